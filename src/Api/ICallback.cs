namespace soldavik.Api
{
    /// <summary>
    /// 网络请求回调
    /// </summary>
    public interface ICallback
    {
    }
}
