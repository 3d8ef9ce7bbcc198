namespace SelteRex.DesktopClient.WPF
{
    /// <summary>
    /// 授权码检查
    /// No file of the program gives the format of a valid activation code, so no code is
    /// accepted: the licensed edition stays locked, and the trial rules apply.
    /// </summary>
    public static class CopyRight
    {
        public static bool CheckCopyRight(string code)
        {
            return false;
        }
    }
}
