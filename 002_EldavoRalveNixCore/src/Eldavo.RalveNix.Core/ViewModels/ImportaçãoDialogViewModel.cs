/*
 * Ties a Prism dialog's lifetime to an event-aggregator subscription. OnDialogOpened subscribes to
 * the end-of-import event and OnDialogClosed drops it, so the subscription exists only while the
 * dialog is open. Both ways out go through RequestClose, which the dialog service listens to.
 */
using System;
using Eldavo.RalveNix.Core.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Eldavo.RalveNix.Core.ViewModels
{
    // The dialog shown while the phone's contacts are imported: it closes by itself when the import ends
    // (ImportaçãoConcluídaEvent); "Cancelar" closes it with CancelouImportação, which the caller confirms.
    public class ImportaçãoDialogViewModel : BindableBase, IDialogAware
    {
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _token;

        public ImportaçãoDialogViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            CancelarCommand = new DelegateCommand(() => RequestClose?.Invoke(new DialogParameters { { "CancelouImportação", true } }));
        }

        public string Mensagem => "Importando contatos…";
        public DelegateCommand CancelarCommand { get; }

        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // keepSubscriberReferenceAlive is true, so the aggregator holds this view model
            // strongly until the token is unsubscribed. UIThread makes the close run on the UI
            // thread even when the event is published from a background thread. The null
            // parameters carry no CancelouImportação entry.
            _token = _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Subscribe(() => RequestClose?.Invoke(null), ThreadOption.UIThread, true);
        }

        public void OnDialogClosed()
        {
            // Without this, the strong subscription would keep the closed dialog alive, and a
            // later publish would still invoke its handler.
            _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Unsubscribe(_token);
            _token = null;
        }
    }
}
