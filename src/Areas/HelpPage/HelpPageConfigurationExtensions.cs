using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;

namespace NFLcito_WEBAPI.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        private const string SampleKey = "MS_HelpPageSamples";

        /// <summary>
        /// Sets the sample shown for the given media type.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.GetSamples()[mediaType] = sample;
        }

        /// <summary>
        /// Gets the samples set for each media type.
        /// </summary>
        public static IDictionary<MediaTypeHeaderValue, object> GetSamples(this HttpConfiguration config)
        {
            return (IDictionary<MediaTypeHeaderValue, object>)config.Properties.GetOrAdd(SampleKey, k => new Dictionary<MediaTypeHeaderValue, object>());
        }
    }
}
