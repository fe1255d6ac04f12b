/*
 * Modal dialog for a check-in comment. Comment is empty until the text box is edited, then it
 * returns the box's text.
 */
using System;
using System.Windows.Forms;

namespace OfficeFrontend
{
    public partial class CommentsForm : Form
    {
        /// <summary>
        /// Resource text is applied before the TextChanged handler is attached, so it does not
        /// count as an edit.
        /// </summary>
        bool mbDefaultText = true;

        public CommentsForm()
        {
            InitializeComponent();
        }

        public string Comment
        {
            get
            {

                if (mbDefaultText)
                    return string.Empty;

                return commentTextBox.Text;
            }
        }

        void commentTextBox_TextChanged(object sender, EventArgs e)
        {
            mbDefaultText = false;
        }
    }
}
