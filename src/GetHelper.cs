/*
 * Fetches a resource by a blocking HTTP GET and returns its body as text or as bytes, or null when
 * the status is not a success code or anything throws. Both methods create and dispose their own
 * client and response per call, so they share no state.
 */
using System;
using System.Net.Http;

namespace Telemetry.Utils.DataServiceUtils.Client.Request
{
    public static class GetHelper
    {
        public static string TryGetStringByHttp(string uri)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = client.GetAsync(uri).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached both on a non-success status and after any swallowed exception, so a caller
            // cannot tell the two apart.
            return null;
        }

        public static byte[] TryGetByteArrayByHttp(string uri)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = client.GetAsync(uri).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsByteArrayAsync().Result;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
