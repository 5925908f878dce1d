namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Progress text of a procedure (attribute progressTextResource in vmxbackend.xml).
    /// </summary>
    public enum VMxProgressTextEnum
    {
        None = 0,
    }
}
