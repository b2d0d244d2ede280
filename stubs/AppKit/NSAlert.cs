// Stand-in for AppKit's NSAlert, NSView and NSTextField: an alert prints its message, informative
// text, numbered buttons and text field on the console and reads the answer from standard input; an
// empty line leaves the field's text as it is, and at the end of input it takes the first button.
using Foundation;

namespace AppKit
{
    public class NSView : NSObject
    {
    }

    public class NSTextField : NSView
    {
        public string StringValue { get; set; } = string.Empty;
    }

    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public NSView AccessoryView { get; set; }

        public void AddButton(string title) => buttons.Add(title);

        /// <summary>
        /// Gives 1000 for the first button, 1001 for the second, and so on.
        /// </summary>
        public nint RunModal()
        {
            Console.WriteLine("== " + MessageText);
            if (!string.IsNullOrEmpty(InformativeText))
            {
                Console.WriteLine(InformativeText);
            }
            for (var i = 0; i < buttons.Count; i++)
            {
                Console.WriteLine("  {0}) {1}", i + 1, buttons[i]);
            }
            if (AccessoryView is NSTextField field)
            {
                Console.Write(field.StringValue.Length > 0 ? "text [" + field.StringValue + "]: " : "text: ");
                var text = Console.ReadLine();
                field.StringValue = string.IsNullOrEmpty(text) ? field.StringValue : text;
            }
            Console.Write("choice: ");
            var answer = Console.ReadLine();
            Console.WriteLine();
            return 1000 + (int.TryParse(answer, out var number) && number >= 1 && number <= buttons.Count ? number - 1 : 0);
        }
    }
}
