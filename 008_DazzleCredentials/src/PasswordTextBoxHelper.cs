using System;
using System.Security;
using System.Windows.Forms;

namespace Dazzle.Credentials
{
  /// <summary>
  /// Handles asterisking out a password in a text box
  /// </summary>
  internal static class PasswordTextBoxHelper
  {
    /// <summary>
    /// The text box only ever shows this sequence repeated, so any character that breaks the
    /// pattern is the one just typed.
    /// </summary>
    private const string signature = "\a\n\v\r";

    /// <summary>
    /// Run when the password text box changes, updates the secure string to match the password
    /// after the modified delta.
    /// </summary>
    /// <param name="textBox">TextBox object to apply logic to</param>
    /// <param name="password">Secure string to store</param>
    public static void PasswordTextChanged(TextBox textBox, SecureString password)
    {
      int selectionStart = textBox.SelectionStart;
      // this won't handle large paste events, so undo them
      if (Math.Abs(password.Length - textBox.TextLength) > 1)
      {
        textBox.Undo();
        return;
      }
      // blank it out from where changes were made
      if (textBox.Text.Length == 0)
      {
        password.Clear();
        return;
      }

      CharEnumerator charEnumerator1 = textBox.Text.GetEnumerator();
      CharEnumerator charEnumerator2 = signature.GetEnumerator();

      // Store the first character mis-match point
      int num = 0;
      // Finds the first position where the box no longer matches the repeating placeholder
      // pattern.
      for (num = 0; num < textBox.Text.Length; ++num)
      {
        charEnumerator1.MoveNext();
        if (!charEnumerator2.MoveNext())
        {
          charEnumerator2.Reset();
          charEnumerator2.MoveNext();
        }
        if (charEnumerator1.Current != charEnumerator2.Current)
          break;
      }

      // Every character still matches and nothing shrank, so the change was the rewrite below
      // re-raising this event; returning stops the loop.
      if (num >= textBox.Text.Length && textBox.Text.Length >= password.Length)
        return;

      // Check to see if we're adding or removing a character
      bool add = true;
      // Equal lengths count as a removal at the mismatch point.
      if (textBox.Text.Length <= password.Length)
        add = false;

      // Apply the change to the password
      if (add)
        password.InsertAt(num, charEnumerator1.Current);
      else
        password.RemoveAt(num);


      // Overwrite the textBox with asterisks
      num = 0;
      charEnumerator2.Reset();
      string newStr = "";
      for (num = 0; num < textBox.Text.Length; ++num)
      {
        if (!charEnumerator2.MoveNext())
        {
          charEnumerator2.Reset();
          charEnumerator2.MoveNext();
        }
        newStr += charEnumerator2.Current;
      }

      textBox.Text = newStr;
      // Assigning Text moves the caret to the start, so the saved position is put back.
      textBox.SelectionStart = selectionStart;
    }
  }
}
