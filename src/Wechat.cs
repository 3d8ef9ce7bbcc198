namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Stand-in for the WeChat Pay payment service, which is not part of this program: every
    /// payment answers unpaid.
    /// </summary>
    public class Wechat
    {
        public bool Pay()
        {
            return false;
        }
    }
}
