/*
 * Calls Util, Util_local and DBmanager helpers directly: login checks against central f_login, hex
 * and byte conversions, the Get* converters, the query helpers on each database, and setApp
 * writing the config file. The query test keeps a HELPER row in both databases with different
 * Readings, so each helper's answer shows which database it read.
 */
using System;
using System.Data;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

public class UtilTests
{
    [Fact]
    public void ValidateLoginNeedsAnActiveUserOfRole177()
    {
        // The name carries a quote; the suffixes i and r give an inactive user and one of another
        // role.
        string name = TestDb.NewLabNo() + "'x";
        TestDb.Central("INSERT INTO f_login(username,PASSWORD,RoleId,active) VALUES (@p0,'pw',177,1),(@p1,'pw',177,0),(@p2,'pw',5,1)", name, name + "i", name + "r");

        // Spaces around the name and after the password are expected to be trimmed before
        // matching.
        Assert.Equal("1", Util.ValidateLogin(" " + name + " ", "pw "));
        Assert.Equal("0", Util.ValidateLogin(name, "wrong"));
        Assert.Equal("0", Util.ValidateLogin(name + "i", "pw"));
        Assert.Equal("0", Util.ValidateLogin(name + "r", "pw"));
    }

    [Fact]
    public void MachineHelpersConvertBytesAndHex()
    {
        Assert.Equal("AB", Util.HexString2Ascii("41 42"));
        Assert.Equal("4142", Util.ConvertToHex("AB"));
        // Spaces are skipped and lower-case hex is accepted.
        Assert.Equal(new byte[] { 0x0A, 0xFF }, Util.HexStringToByteArray("0A ff"));
        // Each byte becomes two upper-case hex digits and a space, trailing space included.
        Assert.Equal("0A FF ", Util.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }));
        // From ABCDEFGHIJ the characters at positions 0, 1, 6, 7 and 9 are kept, giving ABGHJ.
        Assert.Equal("ABGHJ", Util.getLabNo_To_Machine("ABCDEFGHIJ"));
        Assert.True(Util.isNumeric("12.5"));
        Assert.False(Util.isNumeric("12a"));
    }

    [Fact]
    public void ConversionsGiveDefaultsForBlankAndThrowOnText()
    {
        Assert.Equal(0, Util.GetInt(null));
        Assert.Equal(0, Util.GetInt(DBNull.Value));
        Assert.Equal(0L, Util.GetLong("  "));
        Assert.Equal(42, Util.GetInt("42"));
        // Null, DBNull and blank text give the default, but text that is not a number throws.
        Assert.Throws<FormatException>(() => Util.GetInt("4x"));
        Assert.Equal(2.5m, Util.GetDecimal(2.5m));
        Assert.Equal(Util.GetMinDateTime(), Util.GetDateTime(""));
        // Round-trips through the current culture's date format.
        Assert.Equal(new DateTime(2026, 3, 1), Util.GetDateTime(new DateTime(2026, 3, 1).ToString()));
        Assert.Equal("", Util.GetString(DBNull.Value));
        Assert.False(Util.GetBoolean(null));
        Assert.True(Util.GetBoolean("True"));
    }

    [Fact]
    public void QueryHelpersCommitOnlyWhenARowChanges()
    {
        // HELPER is a fixed lab number, so deleting first makes the seed repeatable in both
        // databases.
        TestDb.Central("DELETE FROM mac_data WHERE LabNo='HELPER'");
        TestDb.Central("INSERT INTO mac_data(LabNo,LabObservation_ID,STATUS,isSync) VALUES ('HELPER','1','Done',1)");
        TestDb.Local("DELETE FROM mac_data WHERE LabNo='HELPER'");
        TestDb.Local("INSERT INTO mac_data(LabNo,Reading) VALUES ('HELPER','L')");

        // ExecuteDML returns true only when at least one row changed; no match gives false.
        Assert.True(Util.ExecuteDML("UPDATE mac_data SET Reading='7' WHERE LabNo='HELPER'"));
        Assert.False(Util.ExecuteDML("UPDATE mac_data SET Reading='8' WHERE LabNo='NO-SUCH-LAB'"));
        Assert.False(new DBmanager().ExecuteDML("DELETE FROM mac_data WHERE LabNo='NO-SUCH-LAB'"));
        // Reading 7, the central value, shows DBmanager works on the central database.
        Assert.Equal("7", new DBmanager().ExecuteScalar("SELECT Reading FROM mac_data WHERE LabNo='HELPER'"));
        DataTable dt = new DBmanager().GetDataTable("SELECT LabNo, Reading FROM mac_data WHERE LabNo='HELPER'");
        Assert.Equal("7", dt.Rows[0]["Reading"]);
        // Util_local sees L, the local value.
        Assert.Equal("L", Util_local.exeScalar("SELECT Reading FROM mac_data WHERE LabNo='HELPER'"));
        Assert.Equal("L", Util_local.getDT("SELECT Reading FROM mac_data WHERE LabNo='HELPER'").Rows[0][0]);
        // The count comes back as the string "1".
        Assert.Equal("1", DBmanager.exeScalar("SELECT COUNT(*) FROM mac_data WHERE LabNo='HELPER'"));
        using (MySqlConnection conn = Util.GetMySqlCon())
        {
            conn.Open();
            // No matching row gives an empty string rather than null.
            Assert.Equal("", Util.exeScalarTnx(conn.BeginTransaction(), "SELECT Reading FROM mac_data WHERE LabNo='NO-SUCH-LAB'"));
        }
    }

    [Fact]
    public void SetAppStoresTheSettingInTheConfigFile()
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, "<configuration><appSettings><add key=\"dtFrom\" value=\"\" /></appSettings></configuration>");
        // A separate domain with a temp config lets setApp rewrite that file without touching the
        // tests' own config.
        AppDomain domain = AppDomain.CreateDomain("setApp", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        // The value read inside the domain is passed out through SetData, since DoCallBack returns
        // nothing.
        domain.DoCallBack(() => { Util.setApp("dtFrom", "2026-01-02"); AppDomain.CurrentDomain.SetData("dtFrom", Util.getApp("dtFrom")); });
        Assert.Equal("2026-01-02", domain.GetData("dtFrom"));
        AppDomain.Unload(domain);
        // The file on disk still holds the new value after the domain is gone.
        Assert.Contains("value=\"2026-01-02\"", File.ReadAllText(config));
    }
}
