namespace Jalrovik.CSharp.Common.Models
{
    /// <summary>
    /// What a device login returns: the token sent with each request after it.
    /// </summary>
    public class USERTOKEN_ENTRY
    {
        public USERTOKEN_ENTRY(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }
}
