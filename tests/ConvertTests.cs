/*
 * Tests that a Convert object reads a Serv-U ServUDaemon.ini into domains, users, groups and
 * virtual paths, then writes the Xlight files ftpd.hosts, ftpd.users and ftpd.password. Each test
 * writes its ini text into a fresh temporary folder and calls readServUConfigFile on that folder
 * before writeXlightConfigFiles. The written files are compared after removing carriage returns,
 * so both line-ending styles pass.
 */
using System.IO;
using Xunit;

namespace servUConvert.Tests {
  // Every test here changes the current directory, so they stay in one class and never run in
  // parallel.
  public class ConvertTests {
    /// <summary>
    /// Domain1 gets id 1; user and group sections ending in "|1" are expected to land in that
    /// domain.
    /// </summary>
    const string domains = "[DOMAINS]\nDomain1=127.0.0.1|Main|21|0|1|0\n";

    /// <summary>
    /// Each call makes a new, uniquely named temp folder so tests never share files; the folders
    /// are not deleted afterwards.
    /// </summary>
    static string newDir() {
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      return dir;
    }
    /// <summary>
    /// The read is asserted to succeed here, so any test using this helper fails early on a bad
    /// parse.
    /// </summary>
    static Convert read(string ini) {
      string dir = newDir();
      File.WriteAllText(Path.Combine(dir, "ServUDaemon.ini"), ini);
      Convert convert = new Convert();
      Assert.True(convert.readServUConfigFile(dir));
      return convert;
    }
    static string convertUsers(string ini) {
      string dir = newDir();
      Assert.True(read(ini).writeXlightConfigFiles(dir));
      return File.ReadAllText(Path.Combine(dir, "ftpd.users"));
    }

    [Fact]
    public void readFillsDomainsUsersAndGroups() {
      // Domain2 has an empty IP and id 2, and it is used to check that ids come from the
      // sixth-from-last field.
      Convert convert = read(domains + "Domain2=|Other|2121|0|2|0\n\n" +
        "[Domain1]\nVirPath1=D:\\pub|%HOME%|Pub\nMaxNrUsers=50\n\n" +
        "[USER=bob|1]\nHomeDir=C:\\ftp\\bob\nPassword=xx12345\nGroup=staff\nTimeOut=600\n" +
        "SessionTimeOut=3600\nSpeedLimitDown=204800\nSpeedLimitUp=102400\nMaxNrUsers=3\n" +
        "MaxUsersLoginPerIP=2\nDiskQuota=1|10485760|0\n" +
        "Access1=C:\\ftp\\bob|RWAMLCDP\nAccess2=D:\\pub|RWL\n\n[GROUP=staff|1]\n");
      Assert.Equal(2, convert.domainList.Count);
      ftpDomain domain = convert.domainList[0];
      Assert.Equal("Domain1", domain.name);
      Assert.Equal("127.0.0.1", domain.ip);
      Assert.Equal("21", domain.port);
      Assert.Equal(1, domain.id);
      Assert.Equal(50, domain.maxUsers);
      Assert.Equal("D:\\pub", Assert.Single(domain.servuPathList).realDir);
      Assert.Equal(2, convert.domainList[1].id);

      ftpUser user = Assert.Single(domain.userList);
      Assert.Equal("bob", user.name);
      Assert.Equal("C:\\ftp\\bob", user.homeDir);
      Assert.Equal("xx12345", user.password);
      Assert.Equal("staff", user.group);
      Assert.Equal(600, user.timeout);
      Assert.Equal(3600, user.sessionTimeout);
      // Speed limits are stored in KB: 204800 / 1024 = 200 and 102400 / 1024 = 100.
      Assert.Equal(200, user.downloadSpeed);
      Assert.Equal(100, user.uploadSpeed);
      Assert.Equal(3, user.maxUsers);
      Assert.Equal(2, user.maxIPUsers);
      Assert.True(user.enableDiskQuota);
      // The quota field "1|10485760|0" turns the quota on, and 10485760 / 1024 gives 10240 KB.
      Assert.Equal(10240u, user.maxDiskQuota);
      // The home Access line "RWAMLCDP" is expected to come out as "RWA-LCDS", with M shown as '-'
      // and P as S.
      Assert.Equal("RWA-LCDS", user.homeDirPerm);
      ftpVirtualPath path = Assert.Single(user.virtualPathList);
      Assert.Equal("/Pub/", path.pathName);
      Assert.Equal("D:\\pub", path.realDir);
      Assert.Equal("RWL", path.pathPerm);

      Assert.Equal("staff", Assert.Single(domain.groupList).name);
    }

    [Fact]
    public void writeGivesTheThreeFilesAndLeavesOutADomainWithNoIp() {
      // eve's section carries 2, Domain2's id, and that domain has no IP, so eve is expected in
      // none of the files.
      Convert convert = read(domains + "Domain2=|Other|2121|0|2|0\n\n[Domain1]\nMaxNrUsers=50\n\n" +
        "[USER=bob|1]\nHomeDir=C:\\ftp\\bob\nPassword=xx12345\nAccess1=C:\\ftp\\bob|RL\n\n" +
        "[USER=eve|2]\nPassword=secret\n");
      string dir = newDir();
      Assert.True(convert.writeXlightConfigFiles(dir));
      Assert.Equal("<virtualserver 127.0.0.1:21>\nMaxServerUsers:50\n</virtualserver>\n\n",
        File.ReadAllText(Path.Combine(dir, "ftpd.hosts")).Replace("\r", ""));
      Assert.Equal("<virtualserver 127.0.0.1:21>\n\n<username \"bob\">\n" +
        "VirtualPath: \"/|C:\\ftp\\bob|RL\"\n</username>\n\n</virtualserver>\n\n",
        File.ReadAllText(Path.Combine(dir, "ftpd.users")).Replace("\r", ""));
      Assert.Equal("<virtualserver 127.0.0.1:21>\n\nbob:xx12345\n</virtualserver>\n\n",
        File.ReadAllText(Path.Combine(dir, "ftpd.password")).Replace("\r", ""));
    }

    [Fact]
    public void groupAccessLineForAVirPathIsWritten() {
      string users = convertUsers(domains + "\n[Domain1]\nVirPath1=D:\\pub|%HOME%|Pub\n\n" +
        "[GROUP=staff|1]\nHomeDir=C:\\ftp\\staff\nAccess1=C:\\ftp\\staff|RWAMLCDP\n" +
        "Access2=D:\\pub|RWLP\n");
      // The group Access line "RWLP" for D:\pub is expected as "RWLS", with P written as S.
      Assert.Contains("<groupname \"staff\">\nVirtualPath: \"/Pub/|D:\\pub|RWLS\"\n</groupname>",
        users.Replace("\r", ""));
    }

    [Fact]
    public void virtualPathGetsASeparatorAndRealPathTheUserName() {
      string users = convertUsers(domains + "\n[Domain1]\nVirPath1=D:\\pub|%HOME%|Pub\n" +
        "VirPath2=D:\\share\\%USER%|%HOME%\\data|Mine\nVirPath3=E:\\docs|C:\\ftp\\bob\\docs|Docs\n" +
        "VirPath4=F:\\dir|%HOME%/pub/|DIR\n\n[USER=bob|1]\nHomeDir=C:\\ftp\\bob\n" +
        "Access1=D:\\pub|RL\nAccess2=D:\\share\\%USER%|RL\nAccess3=E:\\docs|RL\nAccess4=F:\\dir|RL\n");
      // The mount point is %HOME%, so the path sits at the root as "/Pub/".
      Assert.Contains("VirtualPath: \"/Pub/|D:\\pub|RL\"", users);
      // %USER% in the real path becomes bob, and %HOME%\data gives the prefix "/data".
      Assert.Contains("VirtualPath: \"/data/Mine/|D:\\share\\bob|RL\"", users);
      // A mount under bob's home directory keeps only the part after it, "docs".
      Assert.Contains("VirtualPath: \"/docs/Docs/|E:\\docs|RL\"", users);
      // A forward-slash mount "%HOME%/pub/" is also accepted and gives "/pub/DIR/".
      Assert.Contains("VirtualPath: \"/pub/DIR/|F:\\dir|RL\"", users);
    }

    [Fact]
    public void emptyPathsReturnFalseAndWriteNothing() {
      string dir = newDir();
      // The fresh folder becomes the current directory so that anything written for an empty path
      // would show up in it.
      Directory.SetCurrentDirectory(dir);
      Convert convert = new Convert();
      Assert.False(convert.readServUConfigFile(""));
      Assert.False(convert.writeXlightConfigFiles(""));
      Assert.Empty(Directory.GetFiles(dir));
    }
  }
}
