/*
 * Sends one authenticated HTTP GET built from command-line arguments, turns the response body and
 * status into a short result code, and writes that code to a per-user registry value. With exactly
 * three arguments, the first names the registry subkey, the second is the query string and the
 * third is sent as the Authorization header. With any other count no request is made, "NoCall" is
 * stored under the base key and the exit code is 0.
 */
using Microsoft.Win32;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AuthRequest
{
    class Program
    {
        static async Task<int> Main(string[] args)
        {
            string result = "NoCall";
            string callResponse = result;
            string OtherProduct = "";
            int retval = 0;
            if (args.Length == 3)
            {
                OtherProduct = args[0];
                string pars = args[1];
                string token = args[2];
                string url_prefix = Environment.GetEnvironmentVariable("AUTHREQUEST_URL_PREFIX") ?? "https://requests.example/code_mgmt/";
                // Counts query fields by splitting on '&'. Exactly five fields, as in
                // "a=1&b=2&c=3&d=4&e=5", select the auto endpoint, and any other count selects the
                // get endpoint.
                int numPars = pars.Split('&').Length;
                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", token);
                string url = url_prefix + (numPars == 5 ? "code_request_auto?" : "code_request_get?") + pars;
                // The exit code stays 1 for every received response, error results included; only
                // an exception resets it to 0.
                retval = 1;
                string statusCode = "";
                bool callFailed = false;
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    callResponse = await response.Content.ReadAsStringAsync();
                    statusCode = response.StatusCode.ToString();
                }
                catch (Exception e)
                {
                    result = e.Message;
                    retval = 0;
                    // Any exception from the request or the body read stores only "Er:0".
                    result = "Er:0";
                    callFailed = true;
                }
                if (!callFailed)
                {
                    if (callResponse.CompareTo("Request correctly stored") == 0)
                    {
                        result = "OK:1";
                    }
                    else if (statusCode.CompareTo("Unauthorized") == 0)
                    {
                        result = "Er:3" + callResponse;
                    }
                    else
                    {
                        // Counts hyphens in the body, stopping at ten. A body with exactly four,
                        // such as "AB-CD-EF-GH-IJ", is stored after the "OK:2" prefix.
                        int count = 0;
                        int stringBegin = 0;
                        bool minusFound = true;
                        int posMinus = 0;
                        while (minusFound && count < 10)
                        {
                            posMinus = callResponse.Substring(stringBegin).IndexOf("-");
                            minusFound = (posMinus == -1 ? false : true);
                            if (!minusFound)
                                break;
                            count++;
                            // Advancing by posMinus + 1 moves just past the hyphen that was found,
                            // so the next search starts after it and each hyphen is counted once.
                            stringBegin += posMinus + 1;
                        }
                        if (count == 4)
                        {
                            result = "OK:2" + callResponse;
                            retval = 1;
                        }
                        else
                        {
                            result = "ErrCode";
                        }
                    }
                }
            }
            string keyValue = @"HKEY_CURRENT_USER\Software\Computer Anwendungen Calvemex\" + OtherProduct;
            // Registry.SetValue creates the key if it does not exist and overwrites any earlier
            // GetRequest value.
            Registry.SetValue(keyValue, "GetRequest", result);
            return retval;
        }
    }
}
