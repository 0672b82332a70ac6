// Stand-in for the Liquid dialog library: a modal dialog whose OK and Cancel buttons close it with that result.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Liquid
{
    public enum DialogButtons { None, OK, Cancel }

    public class DialogEventArgs : EventArgs { }

    public class Dialog : Components.DialogBase
    {
        public Dialog()
        {
            Visibility = Visibility.Collapsed;
            OkButton.Click += delegate { Close(DialogButtons.OK); };
            CancelButton.Click += delegate { Close(DialogButtons.Cancel); };
        }

        public object OkButtonContent
        {
            set { OkButton.Content = value; }
        }

        public DialogButtons Result { get; private set; }

        // the dialog's own buttons, which the host can click
        public Button OkButton { get; } = new Button { Name = "OK", Content = "OK" };
        public Button CancelButton { get; } = new Button { Name = "Cancel", Content = "Cancel" };

        public event EventHandler<DialogEventArgs> Closed;

        public void ShowAsModal()
        {
            if (Visibility == Visibility.Visible) return;
            Result = DialogButtons.None;
            Visibility = Visibility.Visible;
            OpenDialogCount++;
        }

        void Close(DialogButtons result)
        {
            if (Visibility != Visibility.Visible) return;
            Result = result;
            Visibility = Visibility.Collapsed;
            OpenDialogCount--;
            Closed?.Invoke(this, new DialogEventArgs());
        }
    }
}

namespace Liquid.Components
{
    public class DialogBase : ContentControl
    {
        public static int OpenDialogCount { get; protected set; }
    }
}
