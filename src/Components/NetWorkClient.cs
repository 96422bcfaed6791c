using System.Net.Http;

namespace PrileDex.Components
{
    /// <summary>
    /// 网络请求客户端
    /// </summary>
    public class NetWorkClient : HttpClient
    {
    }
}
