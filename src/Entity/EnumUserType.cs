namespace Cloud.Public
{
    /// <summary>
    /// 登录用户类型
    /// </summary>
    public enum EnumUserType
    {
    }
}
