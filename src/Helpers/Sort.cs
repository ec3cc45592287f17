using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows;
using Jalrovik.CSharp.Common.Models;
using Fenvevo.Device.Applications.AddDeviceWizard;
namespace Jalrovik.CSharp.Common.Helpers
{
    /// <summary>
    /// Helper class for sorting the data in a dataGrid.
    /// </summary>
    public class Sort : IComparer
    {
        /// <summary>
        /// Fixed at construction; both StartSorting overloads consult it.
        /// </summary>
        private ListSortDirection direction;
        private bool isDevice = false;
        private bool isNetworkSegment = false;
        private bool isStartingIPColumn;

        /// <summary>
        /// Constructor for the sort class with the sort direction set.
        /// </summary>
        /// <param name="direction">
        /// If Ascending, sorts ascending.
        /// Otherwise, sorts descending.
        /// </param>
        public Sort(ListSortDirection direction)
        {
            this.direction = direction;
        }

        /// <summary>
        /// Sets the sorting sequence to Device mode for the Results Windows IP.
        /// </summary>
        public void SetIsDevice()
        {
            // The two modes exclude each other, and whichever setter runs last decides what
            // Compare casts the rows to.
            isDevice = true;
            isNetworkSegment = false;
        }

        /// <summary>
        /// Sets the sorting sequence to NetworkSegment mode for the IPAddressesTab.
        /// </summary>
        /// <param name="isStartingIPColumn">
        /// If true, sorts by the starting IP Address of the range.
        /// If false, sorts by the ending IP Address of the range.
        /// </param>
        public void SetIsNetworkSegment(bool isStartingIPColumn)
        {
            isDevice = false;
            isNetworkSegment = true;
            // Only read in network segment mode, where it picks FirstIP or LastIP of each IPRange.
            this.isStartingIPColumn = isStartingIPColumn;
        }

        #region ObjectComparator
        /// <summary>
        /// Determines the sort direction by comparing the two objects in the dataGrid.
        /// </summary>
        /// <param name="x">The first object in the dataGrid to compare.</param>
        /// <param name="y">The second object in the dataGrid to compare.</param>
        /// <returns>
        /// If -1, the order of comparison is swapped.
        /// </returns>
        public int Compare(object x, object y)
        {
            char[] ipSplitter = { '.' };
            string str1 = null;
            string str2 = null;
            int numReturned = 0;

            // Exactly one mode should be set before sorting. If neither setter was called, both
            // strings stay null and IPAddress.Parse throws ArgumentNullException. The casts throw
            // InvalidCastException when rows are not Device or IPRange items.
            if (isDevice)
            {
                str1 = ((Device)x).IP;
                str2 = ((Device)y).IP;
            }
            else if (isNetworkSegment)
            {
                if (isStartingIPColumn)
                {
                    str1 = ((IPRange)x).FirstIP.ToString();
                    str2 = ((IPRange)y).FirstIP.ToString();
                }
                else
                {
                    str1 = ((IPRange)x).LastIP.ToString();
                    str2 = ((IPRange)y).LastIP.ToString();
                }
            }

            // begin sorting based on the strings given
            if (IPAddress.Parse(str1).AddressFamily == AddressFamily.InterNetwork &&
                IPAddress.Parse(str2).AddressFamily == AddressFamily.InterNetwork)
            {
                // Only when both addresses are IPv4 are they split on dots and compared part by
                // part. A mix of IPv4 and IPv6 falls through to the text comparison below.
                string[] firstStrArr = str1.Split(ipSplitter);
                string[] secondStrArr = str2.Split(ipSplitter);

                // if both strings are IPv4
                numReturned = StartSorting(firstStrArr, secondStrArr);
            }
            else
            {
                // else if at least one is IPv6 or both
                numReturned = StartSorting(str1.ToUpper(), str2.ToUpper());
            }

            return numReturned;
        }

        /// <summary>
        /// Determines what to return as the numReturned variable (used in Compare) for IPv4 addresses.
        /// </summary>
        /// <param name="str1">The first segmented substring of the full string of the decimalized IPv4 address in the dataGrid.</param>
        /// <param name="str2">The second segmented substring of the full string of the decimalized IPv4 address in the dataGrid.</param>
        /// <returns>
        /// 0 if the two substrings are the same.
        /// 1 or -1 if the substrings are not the same.  This indicates to the dataGrid to swap the order of the comparison of the full strings.
        /// </returns>
        public int StartSorting(string[] str1, string[] str2)        
        {
            // convert the string to an int as strings can be sorted ex. "250" < "80".
            // this is to make sure the sorting is done according to numbers
            for (int i = 0; i < str1.Length; i++)
			{
			    int integer1 = Int32.Parse(str1[i]);
                int integer2 = Int32.Parse(str2[i]);
                int comp = integer1.CompareTo(integer2);

                if (direction == ListSortDirection.Ascending)
                {
                    if (comp != 0)
                        return comp;
                }
                else
                {
                    // Descending inverts the sign of the first unequal part. Equal addresses
                    // return 0 in both directions.
                    if (comp != 0)
                    {
                        if (comp == 1)
                        {
                            comp = -1;
                            return comp;
                        }
                        else
                        {
                            comp = 1;
                            return comp;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Determines what to return as the numReturned variable (used in Compare) for IPv6 addresses.
        /// </summary>
        /// <param name="str1">The first full string of the decimalized IP address in the dataGrid.</param>
        /// <param name="str2">The second full string of the decimalized IP address in the dataGrid.</param>
        /// <returns>
        /// 0 if the two strings are the same.
        /// 1 or -1 if the strings are not the same.  This indicates to the dataGrid to swap the order of the comparison of the full strings.
        /// </returns>
        public int StartSorting(string str1, string str2)
        {
            // Addresses are compared as uppercased text, so hex digits match regardless of case
            // but are not ordered numerically. An IPv4 string mixed with IPv6 is ordered by its
            // characters.
            int comp = str1.CompareTo(str2);

            if (direction == ListSortDirection.Ascending)
            {
                if (comp != 0)
                    return comp;
            }
            else
            {
                if (comp != 0)
                {
                    if (comp == 1)
                    {
                        comp = -1;
                        return comp;
                    }
                    else
                    {
                        comp = 1;
                        return comp;
                    }
                }
            }
            return 0;
        }
        #endregion
    }
}
