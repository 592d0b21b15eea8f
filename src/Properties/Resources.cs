using System.IO;

namespace PointManagement.Properties
{
    // 임베디드 리소스 (logo.png, logo2_round.ico: 빈 자리표시 이미지)
    internal static class Resources
    {
        internal static byte[] logo => Read("logo.png");

        internal static byte[] logo2_round => Read("logo2_round.ico");

        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("PointManagement.Properties." + name))
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
