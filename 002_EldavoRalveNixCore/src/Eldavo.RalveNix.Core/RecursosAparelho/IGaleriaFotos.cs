/*
 * Saves titled image bytes to the device gallery, returning success, and exposes the permission it
 * needs.
 */
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public interface IGaleriaFotos
    {        
        Task<bool> PersistirImagemNaGaleria(byte[] imagem, string título);
        Permission PermissãoNecessária { get; }
    }
}
