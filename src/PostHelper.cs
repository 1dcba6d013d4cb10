/*
 * Sends content by a blocking HTTP POST and reports success as a bool, false when the status is
 * not a success code or anything throws. Each call creates and disposes its own client and
 * response, so the methods share no state and need no call order.
 */
using System;
using System.Net.Http;

namespace Telemetry.Utils.DataServiceUtils.Client.Request
{
    public static class PostHelper
    {
        public static bool TryPostByteArrayByHttp(string uri, byte[] content)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = client.PostAsync(uri, new ByteArrayContent(content)).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool TryPostContentByHttp(string uri, HttpContent content)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = client.PostAsync(uri, content).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static bool TryPostContentByHttp(string uri, HttpContent content, out string response_content)
        {
            // Set before the try so the out value is null on every failure path, exceptions
            // included.
            response_content = null;
            try
            {
                using (var client = new HttpClient())
                using (var response = client.PostAsync(uri, content).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // If the response has no content object, the null-conditional leaves this
                        // null while the method still returns true.
                        response_content = response.Content?.ReadAsStringAsync().Result;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
