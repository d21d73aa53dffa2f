/*
 * A StackLayout that lets callers request an image of it and passes the resulting bytes to a bound
 * command. GerarImagem raises GerarImagemRequested for whichever handler produces the image, and
 * the bytes return through InvocarImagemGeradaCommand, which stores them as the command parameter
 * and executes the command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles;

public class ExportableStackLayout : StackLayout {
    public event EventHandler GerarImagemRequested;

    public static readonly BindableProperty ExportarImagemCommandProperty = BindableProperty.Create(
        nameof(ExportarImagemCommandProperty), typeof(ICommand), typeof(ExportableStackLayout),
        null, BindingMode.OneWay, null, null, null, null);

    public ICommand ExportarImagemCommand {
        get => (ICommand)GetValue(ExportarImagemCommandProperty);
        set {
            // Assigning an equal value returns early, so no property-change notification is
            // raised.
            if (Equals(ExportarImagemCommand, value)) {
                return;
            }
            SetValue(ExportarImagemCommandProperty, value);
            OnPropertyChanged(nameof(ExportarImagemCommand));
        }
    }

    public static readonly BindableProperty ExportarImagemCommandParameterProperty = BindableProperty.Create(
        nameof(ExportarImagemCommandParameterProperty), typeof(object), typeof(ExportableStackLayout),
        default(object), BindingMode.OneWay);

    public object ExportarImagemCommandParameter {
        get => GetValue(ExportarImagemCommandParameterProperty);
        set {
            if (Equals(ExportarImagemCommandParameter, value)) {
                return;
            }
            SetValue(ExportarImagemCommandParameterProperty, value);
            OnPropertyChanged(nameof(ExportarImagemCommandParameter));
        }
    }

    /// <summary>
    /// With no subscriber attached, the null-conditional makes this call do nothing.
    /// </summary>
    public void GerarImagem() {
        GerarImagemRequested?.Invoke(this, EventArgs.Empty);
    }

    public void InvocarImagemGeradaCommand(byte[] imgBytes) {
        // The image bytes overwrite any parameter previously set through binding before the
        // command receives it.
        ExportarImagemCommandParameter = imgBytes;
        ICommand cmd = ExportarImagemCommand;
        // Execution is skipped only when CanExecute returns false; a null command skips both
        // calls.
        if (cmd?.CanExecute(ExportarImagemCommandParameter) == false) {
            return;
        }
        cmd?.Execute(ExportarImagemCommandParameter);
    }
}
