/*
 * Turns an error response body into a readable message by trying three error shapes in turn:
 * UtopiaException.Message, UtopiaAutorizationException.Message, then UtopiaLoginException.Error.
 * The first non-empty value is returned with its double quotes stripped. When none matches, or the
 * body is not valid JSON, the raw text is returned unchanged.
 */
using System;
using System.IO;
using jalriZa.API.Utopia.DataClasses;
using Newtonsoft.Json;

namespace jalriZa.API.SecureDrawer
{
    public class UtopiaExceptionHelper
    {
        /// <summary>
        /// Reads the whole stream and disposes it through the reader, so the stream cannot be read
        /// again afterwards.
        /// </summary>
        public static String GetExceptionFromResponse(Stream responseStream){
            using (var sr = new StreamReader(responseStream))
            {                
                return GetExceptionFromResponse(sr.ReadToEnd());
            }
        }

        public static String GetExceptionFromResponse(String responseContent)
        {
            try
            {
                // The order matters: the first shape with a non-empty field wins, even if a later
                // shape would also match.
                UtopiaException utopiaException = JsonConvert.DeserializeObject<UtopiaException>(responseContent);
                if (utopiaException != null && !String.IsNullOrEmpty(utopiaException.Message))
                {
                    return RemoveQuotation(utopiaException.Message);
                }

                // could not cast to a utopia exception, try json
                UtopiaAutorizationException utopiaAutorizationException = JsonConvert.DeserializeObject<UtopiaAutorizationException>(responseContent);
                if (utopiaAutorizationException != null && !String.IsNullOrEmpty(utopiaAutorizationException.Message))
                {
                    return RemoveQuotation(utopiaAutorizationException.Message);
                }

                // could not cast to a utopia autorization exception, try json
                UtopiaLoginException utopiaLoginException = JsonConvert.DeserializeObject<UtopiaLoginException>(responseContent);
                if (utopiaLoginException != null && !String.IsNullOrEmpty(utopiaLoginException.Error))
                {
                    return RemoveQuotation(utopiaLoginException.Error);
                }
            }
            catch
            {
                // A body that fails to parse as JSON is returned as it is.
                return responseContent;
            }
            return responseContent;
        }

        private static String RemoveQuotation(String message)
        {
            return message.Replace("\"", "");
        }
    }
}
