// Stand-in for the GMap.NET map control library (no package registry here serves it):
// the map providers. Tile servers can't be reached here, so a provider is only its name.

using System.Collections.Generic;

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// Источник тайлов карты. ToString возвращает Name, чтобы список провайдеров показывал имена.
    /// </summary>
    public class GMapProvider
    {
        public string Name { get; private set; }

        internal GMapProvider(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Известные провайдеры карт.
    /// </summary>
    public static class GMapProviders
    {
        public static readonly GMapProvider OpenStreetMap = new GMapProvider("OpenStreetMap");

        public static readonly List<GMapProvider> List = new List<GMapProvider>
        {
            OpenStreetMap,
            new GMapProvider("GoogleMap"),
            new GMapProvider("GoogleSatelliteMap"),
            new GMapProvider("BingMap"),
            new GMapProvider("YandexMap"),
        };
    }
}
