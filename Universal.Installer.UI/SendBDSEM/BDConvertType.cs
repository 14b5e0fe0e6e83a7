namespace Universal.Installer.UI.SendBDSEM
{
    /// <summary>
    /// Baidu oCPC conversion types; the number is posted as "newType" to uploadConvertData.
    /// </summary>
    public enum BDConvertType
    {
        // Baidu's conversion-type code 4, 激活 (activation): the product is installed on this machine.
        Install = 4,
    }
}
