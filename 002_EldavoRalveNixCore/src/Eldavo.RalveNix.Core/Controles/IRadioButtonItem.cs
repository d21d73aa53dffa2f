/*
 * Selectable radio option with change notification, enabled state, title and key; the generic
 * variant hides the object key with a T-typed one.
 */
using System.ComponentModel;

namespace Eldavo.RalveNix.Core.Controles
{
    public interface IRadioButtonItem: INotifyPropertyChanged
    {
        bool EstáSelecionado { get; set; }
        bool EstáHabilitado { get; set; }
        string Título { get; }
        object Chave { get; }
    }
    
    public interface IRadioButtonItem<T>: IRadioButtonItem
    {
        new T Chave { get; }
    }
}
