namespace Foundation.Core.BusinessLayer.Configuration
{
    /// <summary>
    /// Brand of the application; the name is used as a persisted key prefix.
    /// </summary>
    public enum EnumBrand
    {
        Zentario = 0
    }
}
