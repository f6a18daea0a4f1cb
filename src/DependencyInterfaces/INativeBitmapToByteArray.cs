/*
 * Declares a platform conversion from a native bitmap object to a byte array.
 */
using System.Threading.Tasks;

namespace ObnoLin.DependencyInterfaces
{
    public interface INativeBitmapToByteArray
    {
        Task<byte[]> Convert(object bitmap);
    }
}
