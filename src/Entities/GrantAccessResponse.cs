/*
 * Lists the resulting permissions; reading fails if the permissions property is missing or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Entities
{
    public class GrantAccessResponse
    {
        [JsonProperty("permissions", Required = Required.Always)]
        public IEnumerable<Permission> Permissions { get; set; }
    }
}
