// Stand-in for the outside library Autodesk.Http.DevPortal: errors that the API gateway answers with instead of the service.
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Http.Fluent.Implementation;
using Newtonsoft.Json.Linq;

namespace Autodesk.Http.DevPortal
{
    public static class ApigeeErrorParsing
    {
        /// <summary>
        /// A gateway fault, <c>{"fault": {"faultstring": "…", "detail": {"errorcode": "…"}}}</c>, as an exception;
        /// null for any other body, which stays readable.
        /// </summary>
        public static async Task<FluentRestException> TryCreateApigeeException(HttpResponseMessage http)
        {
            if (http?.Content == null)
            {
                return null;
            }

            await http.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            var text = await http.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                if (JToken.Parse(text) is JObject body && body["fault"] is JObject fault)
                {
                    return new FluentRestException(http, (string)fault["faultstring"] ?? "API gateway fault", (string)fault["detail"]?["errorcode"]);
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }

            return null;
        }
    }
}
