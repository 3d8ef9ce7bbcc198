namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// Stand-in for the Alipay payment service, which is not part of this program: every payment
    /// answers unpaid.
    /// </summary>
    public class AliPay
    {
        public bool Pay()
        {
            return false;
        }
    }
}
