/*
 * Lets the user edit a dotted four-part address as one control, using four borderless TextBoxes
 * separated by three "." labels on a Panel. Text joins the fields with dots, and its setter splits
 * a string back into them. The KeyPress and KeyDown handlers accept only digits, backspace and
 * (except in Box4) a dot, move focus between neighbouring fields, and turn values above 255 into
 * "255". Mouse events from the children are passed on as the panel's own, with coordinates shifted
 * into panel space. Any field edit raises both TextChanged and OnClickIPTextBox.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPTextBox
{
	/// <summary>
	/// Summary description for IPTextBox.
	/// </summary>
	public class IPTextBox : System.Windows.Forms.Panel
	{
		/// <summary>
		/// This field-like event hides the inherited Control event of the same name, so only
		/// handlers attached through an IPTextBox reference are called by Box_TextChanged.
		/// </summary>
		public event EventHandler TextChanged;

		/// <summary>
		/// Besides the panel, the value is copied to all seven children so that digits and dots
		/// match; their positions are recomputed only by IPTextBox_SizeChanged.
		/// </summary>
		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				Box1.Font = value;
				Box2.Font = value;
				Box3.Font = value;
				Box4.Font = value;
				label1.Font = value;
				label2.Font = value;
				label3.Font = value;
			}
		}

		/// <summary>
		/// Applied to the panel and to every box and label, in the same way as Font.
		/// </summary>
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				Box1.ForeColor = value;
				Box2.ForeColor = value;
				Box3.ForeColor = value;
				Box4.ForeColor = value;
				label1.ForeColor = value;
				label2.ForeColor = value;
				label3.ForeColor = value;
			}
		}

		public override string Text
		{
			get
			{
				// Always contains three dots, even when fields are empty: fields "192", "168", ""
				// and "1" give "192.168..1".
				return Box1.Text + "." + Box2.Text + "." + Box3.Text + "." + Box4.Text;
			}
			set
			{
				// Null or empty input clears all four fields. Every box assignment raises that
				// box's TextChanged, so one set can fire TextChanged up to four times.
				if ((value != "") && (value != null))
				{
					// Slots with no matching part stay null: "10.0" fills Box1 with "10" and Box2
					// with "0", and Box3 and Box4 get null.
					string[] IPArray = new String[4];
					// The split is capped at 4 parts, so any further dots stay inside the fourth
					// field's text; parts that are missing leave their fields empty.
					value.Split(".".ToCharArray(),4).CopyTo(IPArray, 0);
					Box1.Text = IPArray[0];
					Box2.Text = IPArray[1];
					Box3.Text = IPArray[2];
					Box4.Text = IPArray[3];
				}
				else
				{
					Box1.Text = "";
					Box2.Text = "";
					Box3.Text = "";
					Box4.Text = "";
				}
			}
		}

		/// <summary>
		/// An empty or non-numeric field makes int.Parse throw, and the catch turns this into
		/// false. The whole address is valid only if every field parses to a value from 0 through
		/// 255, so "10.0..1" is invalid.
		/// </summary>
		public bool IsValid()
		{
			try
			{
				int temp = int.Parse(Box1.Text);
				if ((temp < 0) || (temp > 255))
				{
					return false;
				}

				temp = int.Parse(Box2.Text);
				if ((temp < 0) || (temp > 255))
				{
					return false;
				}

				temp = int.Parse(Box3.Text);
				if ((temp < 0) || (temp > 255))
				{
					return false;
				}

				temp = int.Parse(Box4.Text);
				if ((temp < 0) || (temp > 255))
				{
					return false;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// The handlers are attached after InitializeComponent because it creates the boxes and
        /// labels. Disabling shortcuts stops clipboard keys and the default context menu, so text
        /// cannot be pasted past the KeyPress filters.
        /// </summary>
        public IPTextBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Box1.ShortcutsEnabled = false;
			Box1.TextChanged += new EventHandler(Box_TextChanged);
			Box1.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			Box1.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			Box1.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			Box1.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			Box2.ShortcutsEnabled = false ;
			Box2.TextChanged += new EventHandler(Box_TextChanged);
			Box2.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			Box2.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			Box2.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			Box2.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			Box3.ShortcutsEnabled = false;
			Box3.TextChanged += new EventHandler(Box_TextChanged);
			Box3.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			Box3.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			Box3.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			Box3.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			Box4.ShortcutsEnabled = false;
			Box4.TextChanged += new EventHandler(Box_TextChanged);
			Box4.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			Box4.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			Box4.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			Box4.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			label1.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			label1.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			label1.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			label1.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			label2.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			label2.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			label2.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			label2.MouseEnter += new EventHandler(IPTextBox_MouseEnter);

			label3.MouseLeave += new EventHandler(IPTextBox_MouseLeave);
			label3.MouseDown += new MouseEventHandler(IPTextBox_MouseDown);
			label3.MouseUp += new MouseEventHandler(IPTextBox_MouseUp);
			label3.MouseEnter += new EventHandler(IPTextBox_MouseEnter);
		}

		/// <summary>
		/// Each box has two TextChanged handlers. The one added by InitializeComponent runs first,
		/// so OnClickIPTextBox fires before this event.
		/// </summary>
		private void Box_TextChanged(object sender, EventArgs e)
		{
			if (TextChanged != null)
			{
				TextChanged(this,EventArgs.Empty);
			}
		}

		/// <summary>
		/// A child reports coordinates relative to itself, so its Left and Top are added. A press
		/// at (5,3) inside Box2 at Left 32 reaches panel subscribers as (37,3).
		/// </summary>
		private void IPTextBox_MouseDown(object sender, MouseEventArgs e)
		{
			Control tempCtl = (Control)sender;

			MouseEventArgs me = new MouseEventArgs(	e.Button,
													e.Clicks,
													e.X+tempCtl.Left,
													e.Y+tempCtl.Top,
													e.Delta);
			base.OnMouseDown(me);
		}

		private void IPTextBox_MouseUp(object sender, MouseEventArgs e)
		{
			Control tempCtl = (Control)sender;

			MouseEventArgs me = new MouseEventArgs(	e.Button,
													 e.Clicks,
													 e.X+tempCtl.Left,
													 e.Y+tempCtl.Top,
													 e.Delta);
			base.OnMouseUp(me);
		}

		/// <summary>
		/// Moving the pointer from a child onto the panel raises the child's MouseLeave and then
		/// the panel's MouseEnter, so subscribers can see a leave/enter pair while the pointer
		/// stays inside.
		/// </summary>
		private void IPTextBox_MouseEnter(object sender, EventArgs e)
		{
			base.OnMouseEnter(e);
		}

		private void IPTextBox_MouseLeave(object sender, EventArgs e)
		{
			base.OnMouseLeave(e);
		}

		#region Designer
		/// <summary>
		/// After IPTextBox_SizeChanged runs, the layout from left to right is Box1, label1, Box2,
		/// label2, Box3, label3, Box4.
		/// </summary>
		private System.Windows.Forms.TextBox Box1;
		private System.Windows.Forms.TextBox Box2;
		private System.Windows.Forms.TextBox Box3;
		private System.Windows.Forms.TextBox Box4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.ComponentModel.IContainer components;

		protected override void Dispose( Boolean disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );

			// Only an explicit Dispose releases the fields, and only the first time: the finalizer must
			// not touch other objects.
			if (!disposing || Box1 == null) return;

			Box1.Dispose();
			Box2.Dispose();
			Box3.Dispose();
			Box4.Dispose();
			label1.Dispose();
			label2.Dispose();
			label3.Dispose();

			Box1 = null;
			Box2 = null;
			Box3 = null;
			Box4 = null;
			label1 = null;
			label2 = null;
			label3 = null;
		}

		private void InitializeComponent() {
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Box4 = new System.Windows.Forms.TextBox();
            this.Box3 = new System.Windows.Forms.TextBox();
            this.Box2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Box1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(24, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(9, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = ".";
            this.label3.EnabledChanged += new System.EventHandler(this.label_EnabledChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(88, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(9, 12);
            this.label2.TabIndex = 5;
            this.label2.Text = ".";
            this.label2.EnabledChanged += new System.EventHandler(this.label_EnabledChanged);
            // 
            // Box4
            // 
            this.Box4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Box4.Location = new System.Drawing.Point(100, 0);
            this.Box4.MaxLength = 3;
            this.Box4.Name = "Box4";
            this.Box4.Size = new System.Drawing.Size(24, 14);
            this.Box4.TabIndex = 4;
            this.Box4.TabStop = false;
            this.Box4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Box4.TextChanged += new System.EventHandler(this.Box4_TextChanged);
            this.Box4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Box4_KeyDown);
            this.Box4.Leave += new System.EventHandler(this.Box4_Leave);
            this.Box4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box4_KeyPress);
            this.Box4.Enter += new System.EventHandler(this.Box_Enter);
            // 
            // Box3
            // 
            this.Box3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Box3.Location = new System.Drawing.Point(64, 0);
            this.Box3.MaxLength = 3;
            this.Box3.Name = "Box3";
            this.Box3.Size = new System.Drawing.Size(24, 14);
            this.Box3.TabIndex = 3;
            this.Box3.TabStop = false;
            this.Box3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Box3.TextChanged += new System.EventHandler(this.Box3_TextChanged);
            this.Box3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Box3_KeyDown);
            this.Box3.Leave += new System.EventHandler(this.Box3_Leave);
            this.Box3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box3_KeyPress);
            this.Box3.Enter += new System.EventHandler(this.Box_Enter);
            // 
            // Box2
            // 
            this.Box2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Box2.Location = new System.Drawing.Point(32, 0);
            this.Box2.MaxLength = 3;
            this.Box2.Name = "Box2";
            this.Box2.Size = new System.Drawing.Size(24, 14);
            this.Box2.TabIndex = 2;
            this.Box2.TabStop = false;
            this.Box2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Box2.TextChanged += new System.EventHandler(this.Box2_TextChanged);
            this.Box2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Box2_KeyDown);
            this.Box2.Leave += new System.EventHandler(this.Box2_Leave);
            this.Box2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box2_KeyPress);
            this.Box2.Enter += new System.EventHandler(this.Box_Enter);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(56, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(9, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = ".";
            this.label1.EnabledChanged += new System.EventHandler(this.label_EnabledChanged);
            // 
            // Box1
            // 
            this.Box1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Box1.Location = new System.Drawing.Point(4, 0);
            this.Box1.MaxLength = 3;
            this.Box1.Name = "Box1";
            this.Box1.Size = new System.Drawing.Size(24, 14);
            this.Box1.TabIndex = 1;
            this.Box1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.Box1.TextChanged += new System.EventHandler(this.Box1_TextChanged);
            this.Box1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Box1_KeyDown);
            this.Box1.Leave += new System.EventHandler(this.Box1_Leave);
            this.Box1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box1_KeyPress);
            this.Box1.Enter += new System.EventHandler(this.Box_Enter);
            // 
            // IPTextBox
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Box4);
            this.Controls.Add(this.Box3);
            this.Controls.Add(this.Box2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Box1);
            this.Size = new System.Drawing.Size(128, 18);
            this.EnabledChanged += new System.EventHandler(this.IPTextBox_EnabledChanged);
            this.SizeChanged += new System.EventHandler(this.IPTextBox_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// Checks one field for the key and Leave handlers. Empty or non-numeric text counts as
		/// invalid, and so does any value outside 0–255.
		/// </summary>
		private bool IsValid(String inString)
		{
			try
			{
				int temp = int.Parse(inString);
				if ((temp >= 0) && (temp <= 255))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Character 8 is backspace, and any other key that is not a digit or a dot is swallowed. A
		/// dot is never inserted. If the field has text and nothing is selected, the dot clamps the
		/// field and moves focus to Box2.
		/// </summary>
		private void Box1_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ( (e.KeyChar.ToString() == ".")	||
				Char.IsDigit(e.KeyChar)			||
				e.KeyChar == 8 )
			{
				if (e.KeyChar.ToString() == ".")
				{
					if ((Box1.Text != "") && (Box1.SelectionLength == 0))
					{
						if (!IsValid(Box1.Text))
						{
							Box1.Text = "255";

						}

						Box2.Focus();
					}
			
					e.Handled = true;
					return;
				}
				else if (e.KeyChar != 8)
				{
					// True when this digit would become the third character at the end of the
					// field. "19" plus "2" is not handled, so Box1 becomes "192" while focus moves
					// to Box2. "25" plus "6" would be 256, so the field is set to "255" and the
					// key is dropped.
					if (((Box1.Text.Length - Box1.SelectionLength) == 2) && (Box1.SelectionStart == 2))
					{
						if (!IsValid(Box1.Text.Substring(0,2)+e.KeyChar.ToString()))
						{
							Box1.Text = "255";
							e.Handled = true;
						}
						Box2.Focus();
						return;
					}
					else if ((Box1.SelectionLength == 0) && (Box1.SelectionStart == 3))
					{
						Box2.Focus();
						return;
					}
				}
			}
			else
			{
				e.Handled = true;
			}
		
		}

		/// <summary>
		/// Works like Box1_KeyPress, but a dot moves focus to Box3. A backspace at the very start
		/// jumps back to Box1.
		/// </summary>
		private void Box2_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ( (e.KeyChar.ToString() == ".")	||
				Char.IsDigit(e.KeyChar)			||
				e.KeyChar == 8 )
			{
				if (e.KeyChar.ToString() == ".")
				{
					if ((Box2.Text != "") && (Box2.SelectionLength == 0))
					{
						if (!IsValid(Box2.Text))
						{
							Box2.Text = "255";
						}
						Box3.Focus();
					}
					e.Handled = true;
					return;
				}
				else if (e.KeyChar == 8)
				{
					// Backspace with the caret at position 0 goes to the end of Box1 without
					// deleting anything there.
					if ((Box2.SelectionStart == 0) && (Box2.SelectionLength == 0))
					{
						Box1.Focus();
						Box1.SelectionStart = Box1.Text.Length;
						return;
					}
				}
				else 
				{

					if (((Box2.Text.Length - Box2.SelectionLength) == 2) && (Box2.SelectionStart == 2))
					{
						if (!IsValid(Box2.Text.Substring(0,2)+e.KeyChar.ToString()))
						{
							Box2.Text = "255";
							e.Handled = true;
						}
						Box3.Focus();
						return;
					}
					else if ((Box2.SelectionLength == 0) && (Box2.SelectionStart == 3))
					{
						Box3.Focus();
						return;
					}
				}
			}
			else
			{
				e.Handled = true;
			}	
		}

		/// <summary>
		/// Works like Box2_KeyPress, one field further along: it moves forward to Box4 and back to
		/// Box2.
		/// </summary>
		private void Box3_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ( (e.KeyChar.ToString() == ".")	||
				Char.IsDigit(e.KeyChar)			||
				e.KeyChar == 8 )
			{
				if (e.KeyChar.ToString() == ".")
				{
					if ((Box3.Text != "") && (Box3.SelectionLength == 0))
					{
						if (!IsValid(Box3.Text))
						{
							Box3.Text = "255";

						}

						Box4.Focus();
					}
					e.Handled = true;
					return;
				}
				else if (e.KeyChar == 8)
				{
					if ((Box3.SelectionStart == 0) && (Box3.SelectionLength == 0))
					{
						Box2.Focus();
						Box2.SelectionStart = Box2.Text.Length;
						return;
					}
				}
				else 
				{

					if (((Box3.Text.Length - Box3.SelectionLength) == 2) && (Box3.SelectionStart == 2))
					{
						if (!IsValid(Box3.Text.Substring(0,2)+e.KeyChar.ToString()))
						{
							Box3.Text = "255";
							e.Handled = true;
						}
						Box4.Focus();
						return;
					}
					else if ((Box3.SelectionLength == 0) && (Box3.SelectionStart == 3))
					{
						Box4.Focus();
						return;
					}
				}
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// In the last field a dot is swallowed and no key moves focus forward. A third digit that
		/// would exceed 255 sets the field to "255"; any other digit is inserted.
		/// </summary>
		private void Box4_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ( (Char.IsDigit(e.KeyChar))			||
				e.KeyChar == 8 )
			{
				if (e.KeyChar == 8)
				{
					if ((Box4.SelectionStart == 0) && (Box4.SelectionLength == 0))
					{
						Box3.Focus();
						Box3.SelectionStart = Box3.Text.Length;
						return;
					}
				}
				else 
				{					
					if (((Box4.Text.Length - Box4.SelectionLength) == 2) && (Box4.SelectionStart == 2))
					{
						if (!IsValid(Box4.Text.Substring(0,2)+e.KeyChar.ToString()))
						{
							Box4.Text = "255";
							e.Handled = true;
							return;
						}
					}

				}
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Selecting everything on entry lets the next digit replace the field's old value.
		/// </summary>
		private void Box_Enter(object sender, EventArgs e)
		{
			TextBox tempBox = (TextBox)sender;
			tempBox.SelectAll();
		}

		/// <summary>
		/// Keeps the dot labels the same background colour as the panel when
		/// IPTextBox_EnabledChanged changes it.
		/// </summary>
		private void label_EnabledChanged(object sender, EventArgs e)
		{
			Label tempLabel = (Label)sender;
			if (tempLabel.Enabled)
			{
				tempLabel.BackColor = SystemColors.Window;
			}
			else
			{
				tempLabel.BackColor = SystemColors.Control;
			}
		}

		private void IPTextBox_EnabledChanged(object sender, EventArgs e)
		{
			Panel tempPanel = (Panel)sender;

			if (tempPanel.Enabled)
			{
				tempPanel.BackColor = SystemColors.Window;
			}
			else
			{
				tempPanel.BackColor = SystemColors.Control;
			}
		}

		/// <summary>
		/// Spreads the seven children evenly across the width, with one gap before Box1, six
		/// between children and one after Box4, making eight in all. With the designer sizes at
		/// width 128: (128 - (4*24 + 3*9)) / 8 = 5/8 = 0, so the children touch. At width 100 the
		/// result is -23/8 = -2, so they overlap and Box1 starts at x = -2. topdist centres them
		/// vertically: (18 - 14) / 2 = 2.
		/// </summary>
		private void IPTextBox_SizeChanged(object sender, EventArgs e)
		{
			int movedist = (this.Width - (Box1.Width*4+label1.Width*3))/8;
			int topdist = (this.Height-Box1.Height)/2;
			Box1.SetBounds(movedist,topdist,0,0,BoundsSpecified.Location);
			label1.SetBounds(Box1.Right+movedist,topdist,0,0,BoundsSpecified.Location);
			Box2.SetBounds(label1.Right+movedist,topdist,0,0,BoundsSpecified.Location);
			label2.SetBounds(Box2.Right+movedist,topdist,0,0,BoundsSpecified.Location);
			Box3.SetBounds(label2.Right+movedist,topdist,0,0,BoundsSpecified.Location);
			label3.SetBounds(Box3.Right+movedist,topdist,0,0,BoundsSpecified.Location);
			Box4.SetBounds(label3.Right+movedist,topdist,0,0,BoundsSpecified.Location);
		}

		/// <summary>
		/// Right arrow at the end of the text jumps to the start of Box2. Select(0,0) clears the
		/// select-all done by Box_Enter, and Handled stops further arrow processing.
		/// </summary>
		private void Box1_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Right)&&
				(Box1.SelectionLength == 0) &&
				(Box1.SelectionStart == Box1.Text.Length))
			{
				Box2.Focus();
				Box2.SelectionStart = 0;
				Box2.Select(0,0);
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		/// <summary>
		/// Right at the end goes to the start of Box3, and Left at position 0 goes to the end of
		/// Box1.
		/// </summary>
		private void Box2_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Right)&&
				(Box2.SelectionLength == 0) &&
				(Box2.SelectionStart == Box2.Text.Length))
			{
				Box3.Focus();
				Box3.SelectionStart = 0;
				Box3.Select(0,0);
				e.Handled = true;
				return;
			}
			else if ((e.KeyCode == Keys.Left)&&
				(Box2.SelectionLength == 0) &&
				(Box2.SelectionStart == 0))
			{
				Box1.Focus();
				Box1.SelectionStart = Box1.Text.Length;
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		private void Box3_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Right)&&
				(Box3.SelectionLength == 0) &&
				(Box3.SelectionStart == Box3.Text.Length))
			{
				Box4.Focus();
				Box4.SelectionStart = 0;
				Box4.Select(0,0);
				e.Handled = true;
				return;
			}
			else if ((e.KeyCode == Keys.Left)&&
				(Box3.SelectionLength == 0) &&
				(Box3.SelectionStart == 0))
			{
				Box2.Focus();
				Box2.SelectionStart = Box2.Text.Length;
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		/// <summary>
		/// The last field only links back: Left at position 0 goes to the end of Box3.
		/// </summary>
		private void Box4_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Left)&&
				(Box4.SelectionLength == 0) &&
				(Box4.SelectionStart == 0))
			{
				Box3.Focus();
				Box3.SelectionStart = Box3.Text.Length;
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}

		/// <summary>
		/// An empty field is left empty when focus leaves. Any other text that does not parse to
		/// 0–255 becomes "255", for example "300" set through Text.
		/// </summary>
		private void Box1_Leave(object sender, EventArgs e)
		{
			if (Box1.Text.Length != 0)
			{
				if (!IsValid(Box1.Text))
				{
					Box1.Text = "255";
				}

			}
		}

		private void Box2_Leave(object sender, EventArgs e)
		{
			if (Box2.Text.Length != 0)
			{
				if (!IsValid(Box2.Text))
				{
					Box2.Text = "255";
				}

			}
		}

		private void Box3_Leave(object sender, EventArgs e)
		{
			if (Box3.Text.Length != 0)
			{
				if (!IsValid(Box3.Text))
				{
					Box3.Text = "255";
				}

			}
		}

		private void Box4_Leave(object sender, EventArgs e)
		{
			if (Box4.Text.Length != 0)
			{
				if (!IsValid(Box4.Text))
				{
					Box4.Text = "255";
				}

			}
		}

		#region OnClickIPTextBox 이벤트
		/// <summary>
		/// Raised by each box's TextChanged handler, together with a repaint of the panel.
		/// </summary>
		public event EventHandler OnClickIPTextBox;

		private void Box1_TextChanged(object sender, EventArgs e)
		{
			if(OnClickIPTextBox != null)
				OnClickIPTextBox(this, EventArgs.Empty);

			this.Invalidate();
		}

		private void Box2_TextChanged(object sender, EventArgs e)
		{
			if(OnClickIPTextBox != null)
				OnClickIPTextBox(this, EventArgs.Empty);

			this.Invalidate();
		}

		private void Box3_TextChanged(object sender, EventArgs e)
		{
			if(OnClickIPTextBox != null)
				OnClickIPTextBox(this, EventArgs.Empty);

			this.Invalidate();
		}

		private void Box4_TextChanged(object sender, EventArgs e)
		{
			if(OnClickIPTextBox != null)
				OnClickIPTextBox(this, EventArgs.Empty);

			this.Invalidate();
		}
		#endregion
	}
}
