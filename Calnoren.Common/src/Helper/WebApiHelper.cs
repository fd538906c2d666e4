/*
 * Sends HTTP requests and returns each response body as a string. The string-body POSTs go through
 * WebRequest with a JSON content type and a millisecond timeout. The HttpContent POST and the GET
 * each create a new HttpClient whose timeout is the same value cut to whole seconds.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace Calnoren.Common.Helper
{
    public class WebApiHelper
    {
        /// <summary>
        /// Timeout in milliseconds; the constructor always overwrites this initializer, with
        /// 9999999 when no argument is given.
        /// </summary>
        readonly int TimeOut = 999999999;
        public WebApiHelper(int timeout = 9999999)
        {
            TimeOut = timeout;
        }
        public async Task<string> dooPostAsync(string actionUrl, string paras)
        {

            string responseStr = string.Empty;
            //请求API接口
            System.Net.WebRequest request = System.Net.WebRequest.Create(actionUrl);
            
            request.Timeout = TimeOut;
            request.Method = "Post";
            request.ContentType = "application/json";

            //将准备的参数转换为字节数据
            byte[] requestData = System.Text.Encoding.UTF8.GetBytes(paras);

            //转换成data字节信息包装到请求中
            request.ContentLength = requestData.Length;
            // The body is written synchronously even in the async method; only the wait for the
            // response is awaited.
            System.IO.Stream newStream = request.GetRequestStream();
            newStream.Write(requestData, 0, requestData.Length);
            newStream.Close();

            //将响应的结果取出来并且进行读取。
            System.Net.WebResponse response = await request.GetResponseAsync();
            // For HTTP URLs a non-success status makes GetResponseAsync throw WebException before
            // this line, so only successful bodies are read here.
            System.IO.Stream ReceiveStream = response.GetResponseStream();
            using (System.IO.StreamReader stream = new System.IO.StreamReader(ReceiveStream, Encoding.UTF8))
            {
                responseStr = stream.ReadToEnd();
            }

            return responseStr;
        }

        public string dooPost(string actionUrl, System.Net.Http.HttpContent content)
        {

            // TimeOut / 1000 truncates: 9999999 ms becomes 9999 s, and anything under 1000 ms
            // becomes zero, which HttpClient.Timeout rejects.
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
            //请求API接口
            httpClient.Timeout = new TimeSpan(0,0, TimeOut/1000);
            // Blocks on the tasks, so failures surface wrapped in AggregateException; because the
            // status is not checked, the body is returned even for non-success responses.
            return httpClient.PostAsync(actionUrl, content).Result.Content.ReadAsStringAsync().Result;
        }

        public string dooPost(string actionUrl, string paras)
        {

            string responseStr = string.Empty;
            //请求API接口
            System.Net.WebRequest request = System.Net.WebRequest.Create(actionUrl);
            request.Timeout = TimeOut;
            request.Method = "Post";
            request.ContentType = "application/json";

            //将准备的参数转换为字节数据
            byte[] requestData = System.Text.Encoding.UTF8.GetBytes(paras);

            //转换成data字节信息包装到请求中
            request.ContentLength = requestData.Length;
            System.IO.Stream newStream = request.GetRequestStream();
            newStream.Write(requestData, 0, requestData.Length);
            newStream.Close();

            //将响应的结果取出来并且进行读取。
            System.Net.WebResponse response = request.GetResponse();
            // As in the async version, an HTTP error status throws WebException from GetResponse
            // instead of reaching this read.
            System.IO.Stream ReceiveStream = response.GetResponseStream();
            using (System.IO.StreamReader stream = new System.IO.StreamReader(ReceiveStream, Encoding.UTF8))
            {
                responseStr = stream.ReadToEnd();
            }

            return responseStr;
        }




        public string dooGet(string actionUrl)
        {

            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
            //请求API接口

            httpClient.Timeout = new TimeSpan(0, 0, TimeOut / 1000);
            // Same blocking pattern and whole-second timeout as the HttpContent POST.
            var da = httpClient.GetAsync(actionUrl);
            var ret = da.Result;
            return ret.Content.ReadAsStringAsync().Result;
        }


    }
}
