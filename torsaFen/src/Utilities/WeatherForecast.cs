using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Utilities
{
    /// <summary>
    /// Current weather at a point, asked from the weather service whose address is the setting
    /// "WeatherServiceUrl". The service is asked GET address?lat=..&amp;lon=..&amp;units=metric and
    /// answers JSON: weather[0].description (e.g. "clear sky"), main.temp (deg C), wind.speed (m/s)
    /// and wind.deg (degrees the wind comes from).
    /// </summary>
    public class WeatherForecast
    {
        private const int TimeoutMs = 3000;

        public string CloudsType { get; private set; }
        public float WindDirection { get; private set; }
        public float WindSpeed { get; private set; }
        public float Temperature { get; private set; }

        private Task fetch;
        private bool hasForecast;

        /// <summary>
        /// Starts fetching the weather at the point in the background (the caller runs on the UI
        /// timer) and tells whether a forecast has arrived so far; the values are the last good
        /// answer. False while no address is set or the service has not answered.
        /// </summary>
        public bool GetForecast(double lat, double lng)
        {
            string address = Settings.Instance["WeatherServiceUrl"];
            if (string.IsNullOrEmpty(address))
                return false;
            if (fetch == null || fetch.IsCompleted)
            {
                string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}lat={2}&lon={3}&units=metric",
                    address, address.Contains("?") ? "&" : "?", lat, lng);
                fetch = Task.Run(() => Fetch(url));
            }
            return hasForecast;
        }

        private void Fetch(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = TimeoutMs;
                request.ReadWriteTimeout = TimeoutMs;

                string text;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    text = reader.ReadToEnd();

                JObject answer = JObject.Parse(text);
                string clouds = (string)answer.SelectToken("weather[0].description");
                float temperature = (float)answer.SelectToken("main.temp");
                float windSpeed = (float)answer.SelectToken("wind.speed");
                float windDirection = (float?)answer.SelectToken("wind.deg") ?? 0f;

                CloudsType = clouds;
                Temperature = temperature;
                WindSpeed = windSpeed;
                WindDirection = windDirection;
                hasForecast = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
