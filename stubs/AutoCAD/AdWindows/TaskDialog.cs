// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Autodesk.Windows;

public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object? callbackData);

public enum TaskDialogNotification
{
    ButtonClicked,
    VerificationClicked
}

/// <summary>The dialog while it is shown; passed to the callback.</summary>
public class ActiveTaskDialog
{
    internal ActiveTaskDialog(TaskDialog dialog) => Dialog = dialog;

    internal TaskDialog Dialog { get; }
}

public class TaskDialogCallbackArgs
{
    internal TaskDialogCallbackArgs(TaskDialogNotification notification, int buttonId)
    {
        Notification = notification;
        ButtonId = buttonId;
    }

    public TaskDialogNotification Notification { get; }
    public int ButtonId { get; }
}

public class TaskDialogButton
{
    public TaskDialogButton(int id, string text)
    {
        Id = id;
        Text = text;
    }

    public int Id { get; }
    public string Text { get; }
}

/// <summary>A modal dialog with an instruction and one button per choice; a click is reported to Callback.</summary>
public class TaskDialog
{
    public string? WindowTitle { get; set; }
    public string? MainInstruction { get; set; }
    public string? VerificationText { get; set; }
    public bool UseCommandLinks { get; set; }
    public bool AllowDialogCancellation { get; set; }
    public List<TaskDialogButton> Buttons { get; } = new();
    public TaskDialogCallback? Callback { get; set; }

    public void Show(IntPtr owner)
    {
        var active = new ActiveTaskDialog(this);
        var chosen = false;
        var panel = new StackPanel { Margin = new Thickness(12) };
        panel.Children.Add(new TextBlock { Text = MainInstruction, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
        var window = new System.Windows.Window
        {
            Title = WindowTitle,
            Content = panel,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize
        };
        foreach (var button in Buttons)
        {
            var control = new Button { Content = button.Text, Margin = new Thickness(0, 2, 0, 2) };
            if (!UseCommandLinks) control.HorizontalAlignment = HorizontalAlignment.Right;
            control.Click += (_, _) =>
            {
                // A callback that returns true keeps the dialog open.
                var args = new TaskDialogCallbackArgs(TaskDialogNotification.ButtonClicked, button.Id);
                if (Callback?.Invoke(active, args, null) == true) return;
                chosen = true;
                window.Close();
            };
            panel.Children.Add(control);
        }
        // A verification text adds a check box; a click on it is reported to Callback.
        if (!string.IsNullOrEmpty(VerificationText))
        {
            var verification = new CheckBox { Content = VerificationText, Margin = new Thickness(0, 12, 0, 0) };
            verification.Click += (_, _) =>
                Callback?.Invoke(active, new TaskDialogCallbackArgs(TaskDialogNotification.VerificationClicked, 0), null);
            panel.Children.Add(verification);
        }
        // Without cancellation the dialog closes only through a button.
        window.Closing += (_, e) => e.Cancel = !AllowDialogCancellation && !chosen;
        new WindowInteropHelper(window).Owner = owner;
        window.ShowDialog();
    }
}
