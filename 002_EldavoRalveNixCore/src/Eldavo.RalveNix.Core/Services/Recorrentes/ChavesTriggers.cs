/*
 * Defines one constant string naming the recurring trigger as a shared key.
 */
namespace Eldavo.RalveNix.Core.Services.Recorrentes
{
    public class ChavesTriggers
    {
        public const string Recorrentes = "RecorrenteTrigger";  
    }
    
}
