namespace zallarel.Tests
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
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

        private static string Root([CallerFilePath] string file = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));
        }
    }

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
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        /// <summary>The grid's rows as code, name, price, type, size, read through the columns' data properties.</summary>
        private static string[] Grid(Form form)
        {
            var grid = Control<DataGridView>(form, "dataGridView1");
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => string.Join("|",
                new[] { "kalaid", "name", "gheymat", "type", "kalasize" }.Select(p => r.Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == p).Index].Value))).ToArray();
        }

        [Fact]
        public void OpeningListsEveryGoodWithItsTypeName()
        {
            var id = Sql("insert into kala(name,kalasize,gheymat,type) values(@p0,@p1,@p2,@p3); select max(kalaid) from kala", "kot", 42, 1500, 2);
            using (var form = Open())
            {
                Assert.Contains($"{id}|kot|1500|کفش|42", Grid(form));
            }
        }
    }
}
