// Working replacement for the vendor's SDF library (SDF.SDFPlaneData, SDF.SDFPlaneDataFloat3): the decoded
// samples of one channel of a plane. EXR.EXRPlaneData makes the same types.
namespace SDF
{
    /// <summary>The decoded samples of one channel.</summary>
    public abstract class SDFPlaneData
    {
        /// <summary>Decodes a channel of the file; the result is an SDFPlaneDataFloat3.</summary>
        public static SDFPlaneData Make(SDFFile file, PlaneChannel channel)
        {
            return SDFPlaneDataFloat3.Decode(channel);
        }
    }

    /// <summary>A channel of float3 samples.</summary>
    public class SDFPlaneDataFloat3 : SDFPlaneData
    {
        public SDFPlaneDataFloat3(float[,,] data)
        {
            Data = data;
        }

        /// <summary>Samples [row, col, component 0..2].</summary>
        public float[,,] Data { get; }

        public static SDFPlaneDataFloat3 Decode(PlaneChannel channel)
        {
            float[,,] data = new float[channel.Rows, channel.Cols, 3];
            System.Buffer.BlockCopy(channel.Data, 0, data, 0, channel.Data.Length);
            return new SDFPlaneDataFloat3(data);
        }
    }
}
