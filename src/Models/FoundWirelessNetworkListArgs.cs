/*
 * Carries the access points found by one network search to the handlers of the completion event;
 * the list reference is stored as passed.
 */
using System;
using System.Collections.Generic;

namespace Jalrovik.CSharp.Common.Models
{
    /// <summary>
    /// The wireless networks a device sees.
    /// </summary>
    public class FoundWirelessNetworkListArgs : EventArgs
    {
        public FoundWirelessNetworkListArgs(List<AccessPoint> accessPoints)
        {
            AccessPoints = accessPoints;
        }

        public List<AccessPoint> AccessPoints { get; private set; }
    }
}
