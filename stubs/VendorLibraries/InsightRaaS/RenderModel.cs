// Stand-in for the rendering service's client library (InsightRaaS): the render request the add-in builds
// and submits (header, scenes, renderings, sensor grids, environments), stored in the model as JSON
// (JSONHelper) and read back. The real library cannot be had; these are the members the add-in uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InsightRaaS
{
    /// <summary>A render request: who asks, with which product version, and its scenes.</summary>
    public class RenderHeader
    {
        /// <summary>The application that asks for the renders (e.g. "LightAnalysis").</summary>
        public string ConsumerServicesKey { get; set; }
        /// <summary>Version of the asking product; major version 4 and above get version-2 (EXR) results.</summary>
        public string ProductVersion { get; set; }
        public UserInfo UserInfo { get; set; }
        public List<Scene> Scenes { get; set; }
    }

    public class UserInfo
    {
        public string UserId { get; set; }
    }

    public class Scene
    {
        public SceneInfo SceneInfo { get; set; }
        /// <summary>The renderings of the scene; each becomes one job.</summary>
        public List<Rendering> Renderings { get; set; }
    }

    public class SceneInfo
    {
        public string SceneId { get; set; }
    }

    public class Rendering
    {
        public ImageInfo ImageInfo { get; set; }
    }

    public class ImageInfo
    {
        public List<string> Actions { get; set; }
        public ImageParams ImageParams { get; set; }
        public Render Render { get; set; }
        /// <summary>The sensor grid and environments of an energy (illuminance) rendering.</summary>
        public Energy Energy { get; set; }
        public ToneMap ToneMap { get; set; }
        public Storage Storage { get; set; }
    }

    public class ImageParams
    {
        public string ResultFileName { get; set; }
        public int RenderResolutionX { get; set; }
        public int RenderResolutionY { get; set; }
    }

    public class Render
    {
        public string RenderingType { get; set; }
        public string RenderCameraName { get; set; }
        public string ExposureType { get; set; }
        public string RenderQuality { get; set; }
    }

    public class Energy
    {
        /// <summary>The skies to compute; the result holds one plane per environment, in this order.</summary>
        public List<Environment> Environments { get; set; }
        public List<Sensor> Sensors { get; set; }
    }

    /// <summary>
    /// A sensor grid: a rectangle given by three corners ("x y z" in feet) with GridWidth points along
    /// BottomLeft -> BottomRight and GridHeight points along BottomLeft -> TopLeft, one at the centre of
    /// each cell.
    /// </summary>
    public class Sensor
    {
        public string BottomLeft { get; set; }
        public string BottomRight { get; set; }
        public string TopLeft { get; set; }
        public int GridWidth { get; set; }
        public int GridHeight { get; set; }
    }

    /// <summary>One sky at one time.</summary>
    public class Environment
    {
        public Location Location { get; set; }
        public SkyModel SkyModel { get; set; }
        /// <summary>Local time, "yyyy-MM-dd H:mm:ss".</summary>
        public string Time { get; set; }
        /// <summary>Hours from UTC.</summary>
        public int TimeZoneOffset { get; set; }
        public string Type { get; set; }
    }

    /// <summary>Sky type (e.g. "Perez", "CIEClear", "DaylightFactor") and irradiances in W/m².</summary>
    public class SkyModel
    {
        /// <summary>Empty until set (callers read it with Type.ToString()).</summary>
        public string Type { get; set; } = "";
        public double DNI { get; set; }
        public double DHI { get; set; }
        public double GHI { get; set; }
    }

    /// <summary>A site location, "latitude longitude" in degrees; made from and written as that text.</summary>
    [JsonConverter(typeof(LocationConverter))]
    public class Location
    {
        public Location(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }

        public static implicit operator Location(string text)
        {
            return text == null ? null : new Location(text);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    internal class LocationConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Location);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : new Location(Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((Location)value).Text);
        }
    }

    public class ToneMap
    {
    }

    public class Storage
    {
        public string StorageFolderUrl { get; set; }
        public string Type { get; set; }
    }

    /// <summary>Settings of an SPD export.</summary>
    public class RenderSetting
    {
    }

    /// <summary>The outcome of a client operation.</summary>
    public class Result
    {
        public bool Error { get; set; }
        public string Message { get; set; }
    }
}
