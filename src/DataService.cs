using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Android.Content;

namespace GartenbahnReport
{
    public class DataService
    {
        private readonly HttpClient _client;

        public DataService()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// Throws on any non-success status; the click handlers show its message. Returns null if
        /// the body is the JSON literal null.
        /// </summary>
        public async Task<GartenbahnData> GetGartenbahnDataAsync(string password, DateTime date)
        {
            // The date is sent as yyyy-MM-dd, so the time of day is dropped; the password is
            // inserted into the query string without URL encoding.
            string url = $"{Environment.GetEnvironmentVariable("GARTENBAHN_API_URL") ?? "https://reports.example"}/api/gartenbahn/getJeton.php?password={password}&date={date:yyyy-MM-dd}";
            HttpResponseMessage response = await _client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<GartenbahnData>(content);
            }
            else
            {
                throw new Exception("Fehler beim Abrufen der Daten.");
            }
        }
    }
}
