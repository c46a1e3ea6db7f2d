/*
 * Tracks one driver's GPS trail for the map: a stored point collection, its newest point as Last,
 * and that point's coordinates as text for display. Setting or appending points refreshes Last,
 * falling back to the model's most frequent town when no points exist.
 */
using System.Collections.Generic;
using System.Linq;
using Protocol.Data;
using Microsoft.Maps.MapControl.WPF;
using Utils.Windows;

namespace ViewModels.MapBrowser
{
    public class DriverOnMap
    {
        private readonly MapBrowserModel Model;
        
        public string StaffId;
        
        public MapPolyline Line { get; set; }
        
        public GpsPoint Last { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public GpsPoints GetGpsPoints() { return GpsPoints; }
        public void SetGpsPoints(GpsPoints gps) 
        { 
            GpsPoints = gps;

            // The last update from the device became the last point in the array
            if (gps.Count > 0)
            {
                Last = gps[gps.Count - 1];
                Latitude = string.Format("{0}", Last.Latitude);
                Longitude = string.Format("{0}", Last.Longitude);
            }
            // Use the most frequent town lat and lon calculated in the Model
            else if (Model?.MostFrequentTownGps is GpsPoint town)
            {
                Last = town;
                Latitude = string.Format("{0}", town.Latitude);
                Longitude = string.Format("{0}", town.Longitude);
                Logging.WriteLogLine($"Setting default Last for driver: {StaffId} to {Last.Latitude},{Last.Longitude}");
            }
        }        
        /// <summary>
        /// Works on the stored collection returned by GetGpsPoints, then re-runs SetGpsPoints so
        /// Last moves to the newest appended point.
        /// </summary>
        public void AppendGpsPoints(GpsPoints gps) { GpsPoints gpsPoints = GetGpsPoints(); gpsPoints.AddRange(gps); SetGpsPoints(gpsPoints); }
        public DriverOnMap(MapBrowserModel model)
        {
            Model = model;
        }
        public DriverOnMap(string staffId, MapBrowserModel model)
        {
            StaffId = staffId;
            Model = model;
        }
        /// <summary>
        /// Model stays null here, so an empty SetGpsPoints never applies the town fallback.
        /// </summary>
        public DriverOnMap(string staffId, MapPolyline line=null)
        {
            StaffId = staffId;
            if (line != null)
                Line = line;
        }
        private GpsPoints GpsPoints { get; set; } = new GpsPoints();
    }
}
