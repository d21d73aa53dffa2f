/*
 * Shares a receivable's charge asynchronously, given its RecebívelViewModel.
 */
using Eldavo.RalveNix.Core.ViewModels;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.RecursosAparelho
{
    public interface ICompartilhadorCobrança
    {
        Task CompartilharCobrança(RecebívelViewModel recebível);
    }
}
