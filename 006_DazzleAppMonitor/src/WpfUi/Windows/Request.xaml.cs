/*
 * A dialog that asks one question and serves as its own binding source, so its XAML binds directly
 * to QuestionText and AnswerText. Both properties raise PropertyChanged only when their value
 * changes. OK sets DialogResult to true and Cancel sets it to false, each closing the window, so
 * the caller reads AnswerText once the dialog returns true.
 */
using System.Windows.Controls;
using System.ComponentModel;
using Dazzle.Logger;
using System.Windows;
using BrandingHelper;

namespace Dazzle.AppMonitor.WpfUi.Windows
{
    /// <summary>
    /// Interaction logic for Request.xaml
    /// </summary>
    public partial class Request : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Request()
        {
            // Setting the binding source for this view.
            this.DataContext = this;
            // DataContext is assigned before InitializeComponent so the bindings created while
            // loading the XAML resolve against this instance straight away.
            InitializeComponent();
            this.Title = BrandingHelper.BrandingHelper.BrandName;
        }


        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the window has loaded, keyboard focus moves to the Detail element so the user
            // can type the answer immediately.
            this.Detail.Focus();
        }

        private string _questionText;

        public string QuestionText
        {
            get { return _questionText; }
            set
            {
                // The equality check keeps an unchanged value from raising PropertyChanged, so
                // bindings are not refreshed needlessly.
                if (_questionText != value)
                {
                    _questionText = value;
                    this.OnPropertyChanged("QuestionText");
                }
            }
        }

        private string _answerText;
        
        public string AnswerText
        {
            get { return _answerText; }

            set
            {
                if (_answerText != value)
                {
                    _answerText = value;
                    this.OnPropertyChanged("AnswerText");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
