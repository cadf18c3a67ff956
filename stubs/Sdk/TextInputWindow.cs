// Stand-in for the capture host's SDK (PriraTor.Connectors.Sdk.UI.TextInputWindow): the text input
// window runs on the console, printing its prompt and reading one line; an empty line cancels.
using System;

namespace PriraTor.Connectors.Sdk.UI.TextInputWindow
{
    using PriraTor.Connectors.Sdk.UI.TextInputWindow.ViewModels;

    public class TextInputWindow
    {
        public object DataContext { get; set; }

        public bool? ShowDialog()
        {
            var model = (TextInputWindowViewModel)DataContext;
            Console.WriteLine($"{model.Title}: {model.Prompt}" + (model.InputTerm == null ? "" : $" [{model.InputTerm}]"));

            var line = Console.ReadLine();
            if (string.IsNullOrEmpty(line))
                return false;

            model.InputTerm = line;
            return true;
        }
    }
}

namespace PriraTor.Connectors.Sdk.UI.TextInputWindow.ViewModels
{
    public class TextInputWindowViewModel
    {
        public TextInputWindowViewModel(TextInputWindow window, string title, string prompt)
        {
            Title = title;
            Prompt = prompt;
        }

        public string Title { get; }
        public string Prompt { get; }
        public string InputTerm { get; set; }
    }
}
