/*
 * Builds a fixed-size, centred about dialog with two labels and an OK button. The button's
 * DialogResult and its AcceptButton role let either a click or Enter close the dialog.
 */
using System.Windows.Forms;

namespace MoireMaker
{
    public partial class aboutWindow : System.Windows.Forms.Form
    {
        private Label nameLabel;
        private Label descriptionLabel;
        private Button okBtn;
        private System.ComponentModel.Container components = null;

        public aboutWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.descriptionLabel = new Label();
            this.okBtn = new Button();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.nameLabel.Location = new System.Drawing.Point(12, 12);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(98, 20);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "MoireMaker";
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(12, 42);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(300, 30);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = "Draws moire patterns of a function of x and y, coloured through a colormap.";
            // 
            // okBtn
            // 
            this.okBtn.DialogResult = DialogResult.OK;
            this.okBtn.Location = new System.Drawing.Point(237, 80);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 2;
            this.okBtn.Text = "OK";
            this.okBtn.UseVisualStyleBackColor = true;
            // 
            // aboutWindow
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 115);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.nameLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "aboutWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About MoireMaker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Frees the designer component container, when one exists, before the base form cleanup
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
