// Stand-in for an accounting system's data folder, which can't be had here: builds the files the
// provider stand-in reads, the system tables (sydflds, sycpath, sysdata) and company 01's tables.
// Each company table is declared once; its data dictionary rows are made from that declaration.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SampleData
{
    public static class SampleCompany
    {
        public const string CompanyId = "01";

        /// <summary>
        /// Company tables: name, then each field as "name type width[.decimals]" with the FoxPro
        /// types C, N, D and L.
        /// </summary>
        private static readonly string[][] CompanyTables =
        {
            new[] { "arcust", "custno C 10, company C 40, address1 C 40, city C 20, pterms C 20, pdisc N 5.2, pdays N 3, pnet N 3, disc N 5.2, terr C 2, gllink C 6, salesmn C 3, credlim N 12.2, lastsale D 8, taxable L 1" },
            new[] { "icitem", "item C 20, descrip C 40, sku C 20, stkcode C 1, sunmsid C 4, stkumid C 4, sumfact N 10.4, price N 12.2" },
            new[] { "iciloc", "item C 20, loctid C 6, gllink C 6, onhand N 12.2" },
            new[] { "somast", "sono C 10, custno C 10, ordate D 8, ponum C 20, fob C 12, defloc C 6, glarec C 6, pterms C 20, pdisc N 5.2, pdays N 3, pnet N 3, disc N 5.2, terr C 2, salesmn C 3, taxrate N 7.3, sostat C 1, sotype C 1, adduser C 4, adddate D 8, addtime C 8, lckstat C 1, lckuser C 4, lckdate D 8, lcktime C 8, currid C 3, exchrat N 9.5, prnpktk L 1, websono C 20, currhist C 1" },
            new[] { "soaddr", "sono C 10, custno C 10, cshipno C 4, company C 40, address1 C 40, city C 20" },
            new[] { "socomm", "sono C 10, custno C 10, comment C 60" },
            new[] { "sotran", "sono C 10, custno C 10, item C 20, descrip C 40, transeq C 4, tranlineno C 4, qtyord N 12.2, price N 12.2, disc N 5.2, taxrate N 7.3, ordate D 8, terr C 2, salesmn C 3, sostat C 1, sotype C 1, adduser C 4, adddate D 8, addtime C 8, lckstat C 1, lckuser C 4, lckdate D 8, lcktime C 8, currid C 3, exchrat N 9.5, prnpktk L 1, websono C 20, currhist C 1, glsale C 6, glasst C 6, stkcode C 1, umeasur C 4, umfact N 10.4" }
        };

        /// <summary>
        /// Builds the system and company tables into the folder, which is both the Data Source and
        /// the company Path ("Coid=01;Path=folder"); company tables sit there as name + "01.dbf".
        /// </summary>
        public static void Build(string folder)
        {
            Directory.CreateDirectory(folder);
            CreateTable(folder, "sydflds", "tablid C 8, fldno N 3, fldsid C 10, descrip C 30, dtype C 1, fldlen N 3");
            CreateTable(folder, "sycpath", "tablid C 8, compid C 2, cdosdbf C 60");
            CreateTable(folder, "sysdata", "sysid C 4, int1 N 10, str1 C 20, str2 C 30, str3 C 20, str6 C 20, link C 60");
            foreach (string[] table in CompanyTables)
            {
                CreateTable(folder, table[0] + CompanyId, table[1]);
                // The stored folder "/" has "/" as its root, which the connector swaps for Path.
                Insert(folder, "sycpath", ("tablid", table[0].ToUpper()), ("compid", CompanyId), ("cdosdbf", "/"));
                int fldno = 0;
                foreach (string[] field in Fields(table[1]))
                {
                    fldno++;
                    Insert(folder, "sydflds", ("tablid", table[0].ToUpper()), ("fldno", fldno), ("fldsid", field[0].ToUpper()),
                        ("descrip", field[0]), ("dtype", field[1]), ("fldlen", int.Parse(field[2].Split('.')[0])));
                }
            }

            // SO: the last order number, and the FOB text at characters 13 to 24 of str2.
            Insert(folder, "sysdata", ("sysid", "SO" + CompanyId), ("int1", 1041), ("str2", "YNYNNY      Destination "));
            // IC: the stock location (str1), decimal places at character 7 of str3, the ship type (str6).
            Insert(folder, "sysdata", ("sysid", "IC" + CompanyId), ("str1", "MAIN  "), ("str3", "YYNNNY2"), ("str6", "UPS Ground     "));
            // AR: the default GL link at characters 40 to 45 of link.
            Insert(folder, "sysdata", ("sysid", "AR" + CompanyId), ("link", new string(' ', 39) + "400100"));

            string arcust = "arcust" + CompanyId;
            Insert(folder, arcust, ("custno", "C100"), ("company", "Acme Hardware"), ("address1", "1 Main St"), ("city", "Springfield"),
                ("pterms", "2% 10 Net 30"), ("pdisc", 2), ("pdays", 10), ("pnet", 30), ("terr", "NE"), ("gllink", "410"), ("salesmn", "JD"),
                ("credlim", 5000), ("lastsale", "11/02/2026"), ("taxable", 1));
            Insert(folder, arcust, ("custno", "C200"), ("company", "Baker Supply"), ("city", "Shelbyville"), ("pterms", "Net 30"),
                ("pnet", 30), ("terr", "SW"), ("salesmn", "AM"));

            string icitem = "icitem" + CompanyId;
            Insert(folder, icitem, ("item", "W100"), ("descrip", "Widget"), ("sku", "W-100"), ("stkcode", "Y"), ("sunmsid", "EA"),
                ("stkumid", "EA"), ("sumfact", 1), ("price", 4.5));
            Insert(folder, icitem, ("item", "B200"), ("descrip", "Bolts, box of 12"), ("sku", "B-200"), ("stkcode", "Y"), ("sunmsid", "BOX"),
                ("stkumid", "EA"), ("sumfact", 12), ("price", 9));
            Insert(folder, "iciloc" + CompanyId, ("item", "W100"), ("loctid", "MAIN"), ("gllink", "120"), ("onhand", 250));
            Insert(folder, "iciloc" + CompanyId, ("item", "B200"), ("loctid", "MAIN"), ("gllink", ""), ("onhand", 40));
        }

        private static IEnumerable<string[]> Fields(string declaration)
        {
            return declaration.Split(',').Select(field => field.Trim().Split(' '));
        }

        /// <summary>
        /// The file holds one table named after the file; blank fields take the type's empty value.
        /// </summary>
        private static void CreateTable(string folder, string name, string declaration)
        {
            var columns = Fields(declaration).Select(field => field[0] + " " + ColumnType(field[1], field[2]));
            Execute(folder, name, string.Format("CREATE TABLE {0} ({1})", name, string.Join(", ", columns)));
        }

        private static string ColumnType(string dtype, string width)
        {
            switch (dtype)
            {
                case "C":
                    return string.Format("CHAR({0}) DEFAULT ''", width);
                case "N":
                    return string.Format("NUMERIC({0}) DEFAULT 0", width.Replace('.', ','));
                case "D":
                    return "DATE DEFAULT ''";
                default:
                    return "LOGICAL DEFAULT 0";
            }
        }

        /// <summary>
        /// Adds a row to the table in the file folder/name.dbf.
        /// </summary>
        public static void Insert(string folder, string name, params (string Field, object Value)[] values)
        {
            Execute(folder, name, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", name,
                string.Join(", ", values.Select(v => v.Field)), string.Join(", ", values.Select(v => "@" + v.Field))), values);
        }

        private static void Execute(string folder, string name, string sql, params (string Field, object Value)[] values)
        {
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, name + ".dbf"), Pooling = false }.ToString()))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var value in values)
                    {
                        command.Parameters.AddWithValue("@" + value.Field, value.Value);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
