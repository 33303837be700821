// Stand-in for the code management server, a licence server that can't be had here. It listens on
// http://127.0.0.1:<port>/code_mgmt/ (the port is its first argument) and refuses every request with
// 401 Unauthorized and a body that names the request. It never stores a request or hands out a code.
using System.Net;
using System.Text;

namespace CodeMgmt
{
    class Program
    {
        static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + args[0] + "/code_mgmt/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request = context.Request.Url.PathAndQuery.Substring("/code_mgmt/".Length);
                byte[] body = Encoding.UTF8.GetBytes("Refused: " + request);
                context.Response.StatusCode = 401;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
