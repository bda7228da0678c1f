using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calculator.MathLibrary;

namespace Calculator.FrontEnd
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// A boolean that stores if the output window currently displays an answer.
        /// </summary>
        private bool answerShown = false;

        /// <summary>
        /// A boolean that stores if the output window currently displays an error.
        /// </summary>
        private bool errorShown = false;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// This constructor sets up the main window, initializes its components,
        /// subscribes to the Loaded event, and assigns the window to itself as the data context.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Window_Loaded is also attached in the XAML, so it runs twice on load; it only sets
            // focus, so the second call changes nothing.
            this.Loaded += new RoutedEventHandler(Window_Loaded);
            // The TextBox binds to TextWindow, and that binding only resolves because the window
            // is its own data context.
            this.DataContext = this;
        }

        private string _textWindow = String.Empty;

        /// <summary>
        /// Gets or sets the displayed text in the window.
        /// </summary>
        public string TextWindow
        {
            get => _textWindow;
            set
            {
                // Raising PropertyChanged only on a real change stops the two-way binding, which
                // pushes on every keystroke, from echoing the same value back and forth.
                if (value != _textWindow)
                {
                    _textWindow = value;
                    OnPropertyChanged("TextWindow");
                }
            }
        }

        /// <summary>
        /// An event that raises an event after the property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Invokes the PropertyChanged with the corresponding property name.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handles the Loaded event of the window.
        /// Sets the focus on the output text block when the window is loaded.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocusOutputTextBlock();
        }

        /// <summary>
        /// Sets the focus on the output text block.
        /// </summary>
        private void SetFocusOutputTextBlock()
        {
            OutputTextBlock.Focus();
        }

        /// <summary>
        /// Handles the TextChanged event of the text window.
        /// Resets the answerShown and errorShown flags when the text input changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void TextWindow_Changed(object sender, TextChangedEventArgs e)
        {
            // This runs on every text change, including assignments made through TextWindow, so
            // any flag that must survive has to be set after the text is assigned.
            answerShown = false;
            errorShown = false;
        }

        /// <summary>
        /// Adds the specified input as a number to the TextWindow.
        /// </summary>
        /// <param name="c">The input number to add.</param>
        private void AddNumber(string c)
        {
            // The 30-character limit applies only to button input; text typed on the keyboard
            // reaches TextWindow through the binding without this check.
            if (TextWindow.Length >= 30) 
            { 
                SetFocusOutputTextBlock();
                return; 
            }
            // A digit after an answer or an error starts a new expression, unlike an operator,
            // which continues from the answer.
            if (answerShown || errorShown)
            {
                TextWindow = "";
                answerShown = false;
                errorShown = false;
            }

            // The caret is read before the insert because replacing the text moves it.
            int selPosition = OutputTextBlock.CaretIndex;
            TextWindow = TextWindow.Insert(selPosition, c);
            OutputTextBlock.CaretIndex = selPosition + 1;
            OutputTextBlock.Text = TextWindow;
            SetFocusOutputTextBlock();
        }

        /// <summary>
        /// Adds the specified input as an operator to the TextWindow.
        /// </summary>
        /// <param name="c">The input operator to add.</param>
        private void AddOperator(string c)
        {
            if (TextWindow.Length >= 30) 
            { 
                SetFocusOutputTextBlock();
                return; 
            }
            // Only an error is cleared here, so "12" followed by "+" gives "12+" and the answer
            // can be used in the next expression.
            if (errorShown)
            {
                TextWindow = "";
                errorShown = false;
            }

            int selPosition = OutputTextBlock.CaretIndex;
            TextWindow = TextWindow.Insert(selPosition, c);
            OutputTextBlock.CaretIndex = selPosition + 1;
            answerShown = false;
            OutputTextBlock.Text = TextWindow;
            SetFocusOutputTextBlock();
        }

        /// <summary>
        /// Handles the key press event for the textbox.
        /// If the "Enter" key is pressed, it triggers the result button click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments containing information about the key press.</param>
        private void TextBoxKeyPress(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown sees Enter before the TextBox does, and Handled stops the TextBox
            // from acting on it as well.
            if (e.Key == Key.Enter)
            {
                ResultBtn_Click(sender, e);
                e.Handled = true;
                OutputTextBlock.CaretIndex = OutputTextBlock.Text.Length;
            }
        }

        /// <summary>
        /// Handles the click event of the number buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void NumBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // Buttons are matched by their XAML x:Name, so renaming a button in the XAML silently
            // disables it.
            switch (btn.Name)
            {
                case "OneBtn":
                    AddNumber("1");
                    break;
                case "TwoBtn":
                    AddNumber("2");
                    break;
                case "ThreeBtn":
                    AddNumber("3");
                    break;
                case "FourBtn":
                    AddNumber("4");
                    break;
                case "FiveBtn":
                    AddNumber("5");
                    break;
                case "SixBtn":
                    AddNumber("6");
                    break;
                case "SevenBtn":
                    AddNumber("7");
                    break;
                case "EightBtn":
                    AddNumber("8");
                    break;
                case "NineBtn":
                    AddNumber("9");
                    break;
                case "ZeroBtn":
                    AddNumber("0");
                    break;
            }
        }

        /// <summary>
        /// Handles the Click event for the operator buttons.
        /// Adds the corresponding operator based on the clicked button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OpBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            switch (btn.Name)
            {
                case "PlusBtn":
                    AddOperator("+");
                    break;
                case "MinusBtn":
                    AddOperator("-");
                    break;
                case "MulBtn":
                    AddOperator("*");
                    break;
                case "DivBtn":
                    AddOperator("/");
                    break;
                case "ModBtn":
                    AddOperator("%");
                    break;
                case "RootBtn":
                    // The inserted templates leave the caret one character in, because AddOperator
                    // always advances the caret by one.
                    AddOperator("ROOT(;)");
                    break;
                case "RNDBtn":
                    AddOperator("RND(0;1)");
                    break;
                case "OpenBrBtn":
                    AddOperator("(");
                    break;
                case "CloseBrBtn":
                    AddOperator(")");
                    break;
                case "PwrBtn":
                    AddOperator("^");
                    break;
                case "DotBtn":
                    AddOperator(".");
                    break;
                case "FacBtn":
                    AddOperator("!");
                    break;
            }
        }

        /// <summary>
        /// Handles the click event of the result button.
        /// Evaluates the expression entered in the output text block and displays the result.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ResultBtn_Click(object sender, RoutedEventArgs e)
        {
            // While an error is shown, "=" only clears the display and does not evaluate anything.
            if (errorShown)
            {
                TextWindow = "";
                errorShown = false;
            }
            else
            {
                // An empty expression is never passed to the parser.
                if (OutputTextBlock.Text == string.Empty) 
                {
                    SetFocusOutputTextBlock();
                    return; 
                }

                MathLibraryParser.ErrorCode errorCode;
                double result = MathLibraryParser.Evaluate(OutputTextBlock.Text, out errorCode);
                if (errorCode == MathLibraryParser.ErrorCode.MATH_ERROR)
                {
                    TextWindow = "Math Error";
                    errorShown = true;
                }
                else if (errorCode == MathLibraryParser.ErrorCode.SYNTAX_ERROR)
                {
                    TextWindow = "Syntax Error";
                    errorShown = true;
                }
                else
                {
                    // ToString formats with the current culture, so the decimal separator depends
                    // on the system settings.
                    TextWindow = result.ToString();
                    // This is set after the assignment above because the resulting TextChanged
                    // clears both flags.
                    answerShown = true;
                }
            }
            OutputTextBlock.Text = TextWindow;
            SetFocusOutputTextBlock();
            OutputTextBlock.CaretIndex = OutputTextBlock.Text.Length;
        }

        /// <summary>
        /// Deletes the last character from the output text block.
        /// </summary>
        private void DelBtn_Click(object sender, RoutedEventArgs e)
        {
            // The caret is read first, because clearing or shortening the text moves it.
            int position = OutputTextBlock.CaretIndex;
            // After an answer or an error, DEL wipes the whole display, and the removal below then
            // has nothing left to delete.
            if (errorShown || answerShown)
            {
                ClearBtn_Click(sender, e);
                errorShown = false;
                answerShown = false;
            }

            if (TextWindow.Length > 0)
            {
                // The last character is always removed, wherever the caret is; for example, "12+3"
                // with the caret at 4 becomes "12+" with the caret at 3.
                TextWindow = TextWindow.Remove(TextWindow.Length - 1);
                OutputTextBlock.Text = TextWindow;
            }
            SetFocusOutputTextBlock();
            OutputTextBlock.CaretIndex = Math.Max(0, position - 1);
        }

        /// <summary>
        /// Clears the text in the TextWindow.
        /// </summary>
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            TextWindow = "";
            OutputTextBlock.Text = TextWindow;
            SetFocusOutputTextBlock();
        }
    }
}
