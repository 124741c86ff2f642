namespace zallarel.Tests
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Starts the SQL Server stand-in of stubs/ on a fresh database made from src/velrolor_Data.sql.
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        private readonly Process process;

        public SqlServerStandIn()
        {
            string root = Root();
            string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            this.process = Process.Start(new ProcessStartInfo("dotnet", $"\"{root}/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll\" \"{root}/src/velrolor_Data.sql\" \"{db}\"") { UseShellExecute = false });
            // Attempts 0 to 99 swallow the SocketException and wait 100 ms; at i = 100 the filter
            // fails and it escapes, so startup gives up after about ten seconds. Any listener on
            // port 1433 ends the wait.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 1433).Close();
                    return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            this.process.Kill();
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path as compiled, and its parent folder is
        /// taken as the root holding src and stubs.
        /// </summary>
        private static string Root([CallerFilePath] string file = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test but shares one SqlServerStandIn, so rows from
    /// earlier tests stay in the database.
    /// </summary>
    public class ListKalaTests : IClassFixture<SqlServerStandIn>
    {
        /// <summary>Runs SQL of the test's own through SqlClient, values as parameters @p0, @p1, ...</summary>
        private static object Sql(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(ConfigurationManager.ConnectionStrings["velrolor_Data"].ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        private static listkala Open()
        {
            var form = new listkala();
            // Show raises Load; DoEvents lets pending window messages run before controls are
            // read.
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Controls[name] searches only the form's direct children and gives null for an
            // unknown name.
            return (T)form.Controls[name];
        }

        /// <summary>The grid's rows as code, name, price, type, size, read through the columns' data properties.</summary>
        private static string[] Grid(Form form)
        {
            // Columns are found by DataPropertyName, so their on-screen order doesn't matter;
            // First throws when none is bound to a property.
            var grid = Control<DataGridView>(form, "dataGridView1");
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|",
                new[] { "kalaid", "name", "gheymat", "type", "kalasize" }.Select(p => r.Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == p).Index].Value))).ToArray();
        }

        [Fact]
        public void OpeningListsEveryGoodWithItsTypeName()
        {
            // The highest code is taken as the new good's id, which assumes codes grow.
            var id = Sql("insert into kala(name,kalasize,gheymat,type) values(@p0,@p1,@p2,@p3); select max(kalaid) from kala", "kot", 42, 1500, 2);
            using (var form = Open())
            {
                // The fourth field has to be a type name, not the stored number 2.
                Assert.Contains($"{id}|kot|1500|کفش|42", Grid(form));
            }
        }

        [Fact]
        public void TypeComboOffersTheTypesAndChoosesTheFirst()
        {
            using (var form = Open())
            {
                var combo = Control<ComboBox>(form, "comboBox1");
                // Both sides are boxed longs; an int item count would not equal the long count as
                // objects.
                Assert.Equal(Sql("select count(*) from type"), (long)combo.Items.Count);
                Assert.Equal(0, combo.SelectedIndex);
                Assert.Equal("پوشاک", combo.Text);
                Assert.Equal("1", combo.SelectedValue.ToString());
            }
        }

        [Fact]
        public void InsertStoresTheGoodShowsItAndEmptiesTheBoxes()
        {
            using (var form = Open())
            {
                // A price beyond int is refused, and the form's connection is closed again for the next insert.
                Control<TextBox>(form, "txtname").Text = "gran";
                Control<TextBox>(form, "txtsize").Text = "1";
                Control<TextBox>(form, "txtgheymat").Text = "99999999999";
                // PerformClick runs the click handler synchronously, so the SqlException reaches
                // the test.
                Assert.Throws<SqlException>(() => Control<Button>(form, "button2").PerformClick());

                Control<ComboBox>(form, "comboBox1").SelectedIndex = 2;
                Control<TextBox>(form, "txtname").Text = "yakhchal";
                Control<TextBox>(form, "txtsize").Text = "180";
                Control<TextBox>(form, "txtgheymat").Text = "25000";
                Control<Button>(form, "button2").PerformClick();
                var id = Sql("select kalaid from kala where name=@p0 and kalasize=180 and gheymat=25000 and type=3", "yakhchal");
                Assert.Contains($"{id}|yakhchal|25000|لوازم خانگی|180", Grid(form));
                Assert.Equal("", Control<TextBox>(form, "txtname").Text + Control<TextBox>(form, "txtsize").Text + Control<TextBox>(form, "txtgheymat").Text);
                Assert.Equal(-1, Control<ComboBox>(form, "comboBox1").SelectedIndex);
            }
        }

        /// <summary>Clicks the insert button and reads and closes the message box that the click opens.</summary>
        private static string InsertShowing(Form form)
        {
            string shown = null;
            // This timer ticks on the test's thread and still fires while PerformClick waits in
            // the message box's modal loop; each tick takes any open form other than the tested
            // one as the box. This works only where the message box is itself a Form with a
            // msgbox_text field.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true })
            {
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    // The null check keeps the first text only; when no box opens, the result
                    // stays null.
                    if (box != null && shown == null)
                    {
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                Control<Button>(form, "button2").PerformClick();
            }
            return shown;
        }

        [Fact]
        public void InsertWithAFieldLeftEmptyOrNoTypeShowsTheMessageAndStoresNothing()
        {
            using (var form = Open())
            {
                Control<TextBox>(form, "txtname").Text = "nime";
                Control<TextBox>(form, "txtgheymat").Text = "10";
                Assert.Equal("اطلاعات ورودی کامل نیست", InsertShowing(form));
                Assert.Equal(0L, Sql("select count(*) from kala where name=@p0", "nime"));

                // An insert clears the type choice; the next one without a fresh pick is as incomplete.
                Control<TextBox>(form, "txtsize").Text = "1";
                // With size filled and the type chosen at opening, this click stores nime, after
                // its count was already checked.
                Control<Button>(form, "button2").PerformClick();
                Control<TextBox>(form, "txtname").Text = "bitype";
                Control<TextBox>(form, "txtsize").Text = "1";
                Control<TextBox>(form, "txtgheymat").Text = "10";
                Assert.Equal("اطلاعات ورودی کامل نیست", InsertShowing(form));
                Assert.Equal(0L, Sql("select count(*) from kala where name=@p0", "bitype"));
            }
        }

        [Fact]
        public void DeleteRemovesTheGoodWithThatCodeAndAnUnknownCodeNothing()
        {
            var id = Sql("insert into kala(name,kalasize,gheymat,type) values(@p0,@p1,@p2,@p3); select max(kalaid) from kala", "miz", 3, 700, 3);
            using (var form = Open())
            {
                // The code goes in as digits, the only characters this box lets through.
                Control<TextBox>(form, "txthazf").Text = id.ToString();
                Control<Button>(form, "button3").PerformClick();
                Assert.Equal(0L, Sql("select count(*) from kala where kalaid=@p0", id));
                Assert.DoesNotContain(Grid(form), r => r.StartsWith(id + "|"));

                var count = Sql("select count(*) from kala");
                // 999999 is taken to be an unused code. Matching the grid's row count to the
                // table's also shows the grid has no extra row, such as an empty new one.
                Control<TextBox>(form, "txthazf").Text = "999999";
                Control<Button>(form, "button3").PerformClick();
                Assert.Equal(count, Sql("select count(*) from kala"));
                Assert.Equal(count, (long)Grid(form).Length);
            }
        }

        [Fact]
        public void ExitClosesTheForm()
        {
            // No using block: button1 is expected to close and thereby dispose the form.
            var form = Open();
            Control<Button>(form, "button1").PerformClick();
            Assert.True(form.IsDisposed);
        }

        /// <summary>Types a key into the box through the KeyPress handlers the form joined to it; true when it is stopped.</summary>
        private static bool Stopped(Control box, char key)
        {
            // OnKeyPress is protected, so reflection invokes it; it raises KeyPress for the
            // attached handlers without a real keystroke and without changing the text.
            var e = new KeyPressEventArgs(key);
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
            return e.Handled;
        }

        [Fact]
        public void NumberBoxesTakeOnlyDigitsAndBackspaceAndTheNameBoxNoDigits()
        {
            using (var form = Open())
            {
                foreach (var name in new[] { "txtgheymat", "txtsize", "txthazf" })
                {
                    var box = Control<TextBox>(form, name);
                    Assert.False(Stopped(box, '7'), name);
                    Assert.True(Stopped(box, 'a'), name);
                    // ':' follows '9' in character order, so it probes the upper end of the digit
                    // range.
                    Assert.True(Stopped(box, ':'), name);
                    Assert.False(Stopped(box, '\b'), name);
                }
                var txtname = Control<TextBox>(form, "txtname");
                Assert.True(Stopped(txtname, '7'));
                Assert.False(Stopped(txtname, 'a'));
                Assert.False(Stopped(txtname, ':'));
            }
        }

        [Fact]
        public void EnterInThePriceBoxMovesToTheSizeBox()
        {
            using (var form = Open())
            {
                // Focus takes effect only on a visible form, which Open provides; Enter arrives as
                // '\r' and must be consumed as well as move the focus.
                Control<TextBox>(form, "txtgheymat").Focus();
                Assert.True(Stopped(Control<TextBox>(form, "txtgheymat"), '\r'));
                Assert.True(Control<TextBox>(form, "txtsize").Focused);
            }
        }
    }
}
