/*
 * Lists goods from the kala table, joined to their type names, in a grid; adds a row built from
 * three text boxes and a type picked in a combo; and deletes a row by the id typed into a box. On
 * Load, the join query fills table "a" of the shared DataSet, and sqlDAkalatype fills the type
 * list behind the combo. The insert and delete handlers each reset the shared static command, run
 * it on a briefly opened connection, then clear the DataSet, refill "a" with the same join and
 * rebind the grid. KeyPress handlers decide which characters each text box accepts.
 */
namespace zallarel
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Windows.Forms;

    public class listkala : Form
    {
        /// <summary>
        /// Static, so every instance of the form uses this one command; each handler sets its
        /// Connection, Parameters and CommandText again before running it, so nothing is kept from
        /// an earlier call.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand("");
        private Button button1;
        private Button button2;
        private Button button3;
        private IContainer components = null;
        private ComboBox comboBox1;
        private SqlConnection sqlConnection1;
        private DataGridView dataGridView1;
        /// <summary>
        /// Static, so every open listkala shows and clears the same table "a"; an insert or delete
        /// in one form empties and refills the data bound to the others too.
        /// </summary>
        private static DataSet ds = new DataSet();
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private DataGridViewTextBoxColumn name;
        private TextBox txtgheymat;
        private TextBox txthazf;
        private TextBox txtname;
        private TextBox txtsize;
        /// <summary>
        /// Scratch holder for the SQL text a handler is about to run; its value is not read between
        /// calls.
        /// </summary>
        private String s;
        private BindingSource typeBindingSource;
        private SqlCommand sqlSelectCommand1;
        private SqlCommand sqlInsertCommand1;
        private SqlCommand sqlUpdateCommand1;
        private SqlCommand sqlDeleteCommand1;
        /// <summary>
        /// Adapter over the type table, with its four commands and a mapping of "Table" to "type"
        /// set in InitializeComponent; this form only calls its Fill.
        /// </summary>
        private SqlDataAdapter sqlDAkalatype;

        public listkala()
        {
            this.InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Created with empty select text; the join query is put into it just before Fill
            // below.
            SqlDataAdapter adapter = new SqlDataAdapter("", this.sqlConnection1);
            cmd.Connection = this.sqlConnection1;
            // Only emptiness is checked, of the three boxes and of the type choice.
            if ((((this.txtname.Text == "") || (this.txtsize.Text == "")) || (this.txtgheymat.Text == "")) || (this.comboBox1.SelectedValue == null))
            {
                MessageBox.Show("اطلاعات ورودی کامل نیست");
            }
            else
            {
                this.s = "insert into kala(name,kalasize,gheymat,type  )values(@name,@kalasize,@gheymat,@type)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@name", this.txtname.Text);
                cmd.Parameters.AddWithValue("@kalasize", this.txtsize.Text);
                cmd.Parameters.AddWithValue("@gheymat", this.txtgheymat.Text);
                // ValueMember is typeid, so SelectedValue is the chosen type's id, e.g. id 3 gives
                // "3" and then 3; the other three values go as text and the server converts them.
                cmd.Parameters.AddWithValue("@type", int.Parse(this.comboBox1.SelectedValue.ToString()));
                cmd.CommandText = this.s;
                // The connection is closed again, also when the insert throws, so the next Open works;
                // Fill then opens and closes it on its own when it finds it closed.
                this.sqlConnection1.Open();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    this.sqlConnection1.Close();
                }
                // Clears every table in ds before refilling, since Fill without a primary key
                // would add the list again beneath the old rows.
                ds.Clear();
                this.s = "Select kala.kalaid,kala.name,kala.kalasize,kala.gheymat,type.name as type From kala,type where kala.type=type.typeid ";
                adapter.SelectCommand.CommandText = this.s;
                adapter.Fill(ds, "a");
                this.dataGridView1.DataSource = ds;
                this.dataGridView1.DataMember = "a";
                // Chained assignment, so the three boxes are emptied together.
                this.txtname.Text = this.txtsize.Text = this.txtgheymat.Text = "";
                // Index -1 clears the type choice, so the next insert needs a fresh pick. It is set
                // twice, as the bound list moves the combo back to its first row on the first set.
                this.comboBox1.SelectedIndex = -1;
                this.comboBox1.SelectedIndex = -1;
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            SqlDataAdapter adapter = new SqlDataAdapter("", this.sqlConnection1);
            this.s = "delete from kala where kalaid =@kalaid";
            cmd.Connection = this.sqlConnection1;
            cmd.Parameters.Clear();
            // The id goes as text; the key filter keeps it to digits, and an id with no row
            // deletes nothing without any message.
            cmd.Parameters.AddWithValue("@kalaid", this.txthazf.Text);
            cmd.CommandText = this.s;
            this.sqlConnection1.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.sqlConnection1.Close();
            }
            // Same clear-refill-rebind order as after an insert, so the grid shows the row as
            // gone.
            ds.Clear();
            this.s = "Select kala.kalaid,kala.name,kala.kalasize,kala.gheymat,type.name as type From kala,type where kala.type=type.typeid";
            adapter.SelectCommand.CommandText = this.s;
            adapter.Fill(ds, "a");
            this.dataGridView1.DataSource = ds;
            this.dataGridView1.DataMember = "a";
        }

        private void button5_Click(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once, before the form is first shown; the grid and combo are empty until then.
        /// </summary>
        private void listkala_Load(object sender, EventArgs e)
        {
            // The static ds may still hold "a" from an earlier instance of the form, so it is
            // emptied first.
            ds.Clear();
            SqlDataAdapter adapter = new SqlDataAdapter("", this.sqlConnection1);
            String selectCommandText = "Select kala.kalaid,kala.name,kala.kalasize,kala.gheymat,type.name as type From kala,type where kala.type=type.typeid";
            adapter.SelectCommand.CommandText = selectCommandText;
            adapter.Fill(ds, "a");

            this.dataGridView1.DataSource = ds;
            this.dataGridView1.DataMember = "a";

            // The types get a DataSet of their own, filled before the combo is bound so the first is chosen.
            DataSet types = new DataSet();
            // Through the adapter's mapping the rows land in a table named "type", which is the
            // DataMember typeBindingSource was given.
            this.sqlDAkalatype.Fill(types);
            this.typeBindingSource.DataSource = types;
            this.comboBox1.DataSource = this.typeBindingSource;
        }

        /// <summary>
        /// Builds the controls and binds each grid column to a column of the join query by
        /// DataPropertyName, with "type" being the alias of type.name. It reads the connection
        /// string from the "velrolor_Data" config entry and wires the click, KeyPress and Load
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(listkala));
            this.dataGridView1 = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.name = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.Column4 = new DataGridViewTextBoxColumn();
            this.button2 = new Button();
            this.txtgheymat = new TextBox();
            this.txtname = new TextBox();
            this.txtsize = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label5 = new Label();
            this.button3 = new Button();
            this.button1 = new Button();
            this.txthazf = new TextBox();
            this.label3 = new Label();
            this.sqlConnection1 = new SqlConnection();
            this.comboBox1 = new ComboBox();
            this.typeBindingSource = new BindingSource(this.components);
            this.sqlSelectCommand1 = new SqlCommand();
            this.sqlInsertCommand1 = new SqlCommand();
            this.sqlUpdateCommand1 = new SqlCommand();
            this.sqlDeleteCommand1 = new SqlCommand();
            this.sqlDAkalatype = new SqlDataAdapter();
            this.label4 = new Label();
            ((ISupportInitialize) this.dataGridView1).BeginInit();
            ((ISupportInitialize) this.typeBindingSource).BeginInit();
            base.SuspendLayout();
            // The grid only shows the list, and an empty new row would start an edit as it is refilled.
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = SystemColors.ActiveCaptionText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.Column1, this.name, this.Column2, this.Column3, this.Column4 });
            this.dataGridView1.Location = new Point(12, 0x19);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new Size(0x127, 0xb0);
            this.dataGridView1.TabIndex = 1;
            this.Column1.DataPropertyName = "kalaid";
            this.Column1.HeaderText = "کد کالا";
            this.Column1.Name = "Column1";
            this.name.DataPropertyName = "name";
            this.name.HeaderText = "نام کالا";
            this.name.Name = "name";
            this.Column2.DataPropertyName = "gheymat";
            this.Column2.HeaderText = "قیمت";
            this.Column2.Name = "Column2";
            this.Column3.DataPropertyName = "type";
            this.Column3.HeaderText = "نوع";
            this.Column3.Name = "Column3";
            this.Column4.DataPropertyName = "kalasize";
            this.Column4.HeaderText = "سایز";
            this.Column4.Name = "Column4";
            this.button2.Location = new Point(0x166, 0xaf);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x1a);
            this.button2.TabIndex = 3;
            this.button2.Text = "درج";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.txtgheymat.Location = new Point(0x154, 0x3b);
            this.txtgheymat.Name = "txtgheymat";
            this.txtgheymat.Size = new Size(100, 20);
            this.txtgheymat.TabIndex = 0;
            this.txtgheymat.KeyPress += new KeyPressEventHandler(this.txtgheymat_KeyPress);
            this.txtname.Location = new Point(340, 0x7d);
            this.txtname.Name = "txtname";
            this.txtname.Size = new Size(100, 20);
            this.txtname.TabIndex = 2;
            this.txtname.KeyPress += new KeyPressEventHandler(this.txtname_KeyPress);
            this.txtsize.Location = new Point(340, 0x5c);
            this.txtsize.Name = "txtsize";
            this.txtsize.Size = new Size(100, 20);
            this.txtsize.TabIndex = 1;
            this.txtsize.KeyPress += new KeyPressEventHandler(this.txtsize_KeyPress);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(460, 0x3e);
            this.label1.Name = "label1";
            this.label1.Size = new Size(30, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "قیمت";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x1cd, 0x60);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x1d, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "سایز";
            this.label2.Click += new EventHandler(this.label2_Click);
            this.label5.AutoSize = true;
            this.label5.Location = new Point(470, 130);
            this.label5.Name = "label5";
            this.label5.Size = new Size(20, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "نام";
            this.button3.Location = new Point(0xde, 0xe2);
            this.button3.Name = "button3";
            this.button3.Size = new Size(0x4b, 0x1a);
            this.button3.TabIndex = 14;
            this.button3.Text = "حذف";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            this.button1.Location = new Point(0x8d, 0xe4);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 15;
            this.button1.Text = "خروج";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click_1);
            this.txthazf.Location = new Point(330, 230);
            this.txthazf.Name = "txthazf";
            this.txthazf.Size = new Size(100, 20);
            this.txthazf.TabIndex = 0x11;
            this.txthazf.KeyPress += new KeyPressEventHandler(this.txthazf_KeyPress);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0x1b6, 0xe9);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x27, 13);
            this.label3.TabIndex = 0x12;
            this.label3.Text = "کد کالا";
            this.sqlConnection1.ConnectionString = ConfigurationManager.ConnectionStrings["velrolor_Data"].ConnectionString;
            this.sqlConnection1.FireInfoMessageEventOnUserErrors = false;
            this.comboBox1.DisplayMember = "name";
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(0x154, 0x1a);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(100, 0x15);
            this.comboBox1.TabIndex = 0x16;
            this.comboBox1.ValueMember = "typeid";
            this.typeBindingSource.DataMember = "type";
            this.sqlSelectCommand1.CommandText = "SELECT     name, typeid\r\nFROM         type";
            this.sqlSelectCommand1.Connection = this.sqlConnection1;
            this.sqlInsertCommand1.CommandText = "INSERT INTO [type] ([name], [typeid]) VALUES (@name, @typeid);\r\nSELECT name, typeid FROM type WHERE (typeid = @typeid)";
            this.sqlInsertCommand1.Connection = this.sqlConnection1;
            this.sqlInsertCommand1.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@name", SqlDbType.NVarChar, 0, "name"), new SqlParameter("@typeid", SqlDbType.Int, 0, "typeid") });
            this.sqlUpdateCommand1.CommandText = resources.GetString("sqlUpdateCommand1.CommandText");
            this.sqlUpdateCommand1.Connection = this.sqlConnection1;
            this.sqlUpdateCommand1.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@name", SqlDbType.NVarChar, 0, "name"), new SqlParameter("@typeid", SqlDbType.Int, 0, "typeid"), new SqlParameter("@IsNull_name", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "name", DataRowVersion.Original, true, null, "", "", ""), new SqlParameter("@Original_name", SqlDbType.NVarChar, 0, ParameterDirection.Input, false, 0, 0, "name", DataRowVersion.Original, null), new SqlParameter("@Original_typeid", SqlDbType.Int, 0, ParameterDirection.Input, false, 0, 0, "typeid", DataRowVersion.Original, null) });
            this.sqlDeleteCommand1.CommandText = "DELETE FROM [type] WHERE (((@IsNull_name = 1 AND [name] IS NULL) OR ([name] = @Original_name)) AND ([typeid] = @Original_typeid))";
            this.sqlDeleteCommand1.Connection = this.sqlConnection1;
            this.sqlDeleteCommand1.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@IsNull_name", SqlDbType.Int, 0, ParameterDirection.Input, 0, 0, "name", DataRowVersion.Original, true, null, "", "", ""), new SqlParameter("@Original_name", SqlDbType.NVarChar, 0, ParameterDirection.Input, false, 0, 0, "name", DataRowVersion.Original, null), new SqlParameter("@Original_typeid", SqlDbType.Int, 0, ParameterDirection.Input, false, 0, 0, "typeid", DataRowVersion.Original, null) });
            this.sqlDAkalatype.DeleteCommand = this.sqlDeleteCommand1;
            this.sqlDAkalatype.InsertCommand = this.sqlInsertCommand1;
            this.sqlDAkalatype.SelectCommand = this.sqlSelectCommand1;
            this.sqlDAkalatype.TableMappings.AddRange(new DataTableMapping[] { new DataTableMapping("Table", "type", new DataColumnMapping[] { new DataColumnMapping("name", "name"), new DataColumnMapping("typeid", "typeid") }) });
            this.sqlDAkalatype.UpdateCommand = this.sqlUpdateCommand1;
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0x1be, 0x1d);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x2c, 13);
            this.label4.TabIndex = 0x17;
            this.label4.Text = "نوع کالا";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.InactiveCaptionText;
            base.ClientSize = new Size(500, 0x10d);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.comboBox1);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.txthazf);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.button3);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.txtsize);
            base.Controls.Add(this.txtname);
            base.Controls.Add(this.txtgheymat);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.dataGridView1);
            base.Name = "listkala";
            this.RightToLeft = RightToLeft.Yes;
            this.Text = "لیست کالا";
            base.Load += new EventHandler(this.listkala_Load);
            ((ISupportInitialize) this.dataGridView1).EndInit();
            ((ISupportInitialize) this.typeBindingSource).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void label2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enter fails the digit test too, so the keystroke is suppressed and only moves focus on
        /// to the size box.
        /// </summary>
        private void txtgheymat_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the digits '0' through '9' and Backspace get through. Everything else, the other
            // control keys included, is suppressed.
            if (((e.KeyChar < '0') || (e.KeyChar > '9')) && (e.KeyChar != '\b'))
            {
                e.Handled = true;
            }
            if (e.KeyChar == '\r')
            {
                this.txtsize.Focus();
            }
        }

        /// <summary>
        /// Same filter as the price box, for the id that button3 deletes.
        /// </summary>
        private void txthazf_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (((e.KeyChar < '0') || (e.KeyChar > '9')) && (e.KeyChar != '\b'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every key but a digit passes, Enter and Backspace included.
        /// </summary>
        private void txtname_KeyPress(object sender, KeyPressEventArgs e)
        {
            // This is the reverse of the numeric boxes: the digits '0' through '9' are blocked in
            // the name.
            if ((e.KeyChar >= '0') && (e.KeyChar <= '9'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same digit-and-Backspace filter as the price box, without its Enter jump.
        /// </summary>
        private void txtsize_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (((e.KeyChar < '0') || (e.KeyChar > '9')) && (e.KeyChar != '\b'))
            {
                e.Handled = true;
            }
        }
    }
}
