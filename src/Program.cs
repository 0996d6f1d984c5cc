/*
 * Converts a Serv-U daemon ini file into the three Xlight files ftpd.hosts, ftpd.users and
 * ftpd.password. Main passes the Serv-U directory to Convert.readServUConfigFile. That method
 * walks the ini line by line, builds ftpDomain objects from the [DOMAINS] section, and attaches
 * users, groups and Serv-U path mappings to them. The currentUser, currentGroup and currentDomain
 * fields record which section the following key=value lines belong to. Only after a successful
 * read does Main call writeXlightConfigFiles, which moves into the Xlight directory and has each
 * domain, user, group and virtual path print its own blocks. The read and write methods catch
 * their exceptions and show them in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace servUConvert {
  static class Program {
    [STAThread]
    static void Main(string[] args) {
      // Both directories are required; with fewer arguments only the usage text is printed and
      // nothing is read or written.
      if (args.Length < 2) {
        Console.WriteLine("usage: servUConvert <Serv-U directory> <Xlight directory>");
        return;
      }
      Convert convert = new Convert();
      // The read changes the current directory: the write path is taken from where we started
      string startDir = System.IO.Directory.GetCurrentDirectory();
      // Writing happens only when the whole ini was read without an exception, so a failed read
      // creates no Xlight files.
      if (convert.readServUConfigFile(args[0])) {
        System.IO.Directory.SetCurrentDirectory(startDir);
        convert.writeXlightConfigFiles(args[1]);
      }
    }
  }

  /// <summary>
  /// Holds the parsed domains and the parse cursor. At most one of currentUser, currentGroup and
  /// currentDomain is non-null at a time: every section header resets all three and then sets the
  /// one matching that header, so the key=value lines that follow go to that section only.
  /// </summary>
  public class Convert {
    // for convert
    public List<ftpDomain> domainList;

    // for process
    public ftpUser currentUser;
    public ftpGroup currentGroup;
    public ftpDomain currentDomain;

    public Convert() {
      domainList = new List<ftpDomain>();
      currentUser = null;
      currentGroup = null;
      currentDomain = null;
    }
    ~Convert() {
      // free domainList
      domainList.Clear();
      currentUser = null;
      currentGroup = null;
      currentDomain = null;
    }

    /// <summary>
    /// Writes ftpd.hosts in the current directory, which writeXlightConfigFiles has set to the
    /// Xlight directory; CreateText replaces an existing file. Any exception is shown and swallowed
    /// here, so the caller goes on to the next file.
    /// </summary>
    public void writeXlightServerConfigFile() {
      System.IO.StreamWriter writer = null;
      try {
        writer = new System.IO.FileInfo("ftpd.hosts").CreateText();
        foreach(ftpDomain domain in domainList)
        {
          domain.writeServerConfig(writer);
        }
      }
      catch (System.IO.IOException e1) {
        MessageBox.Show(e1.Message);
      }
      catch (System.Exception e2) {
        MessageBox.Show(e2.Message);
      }
      finally {
        if (writer != null) {
          writer.Close();
        }
      }
    }
    /// <summary>
    /// Same pattern as the hosts writer, producing ftpd.users with one block per domain holding its
    /// users and groups.
    /// </summary>
    public void writeXlightUserConfigFile() {
      System.IO.StreamWriter writer = null;
      try {
        writer = new System.IO.FileInfo("ftpd.users").CreateText();
        foreach (ftpDomain domain in domainList) {
          domain.writeUserConfig(writer);
        }
      }
      catch (System.IO.IOException e1) {
        MessageBox.Show(e1.Message);
      }
      catch (System.Exception e2) {
        MessageBox.Show(e2.Message);
      }
      finally {
        if (writer != null) {
          writer.Close();
        }
      }
    }
    /// <summary>
    /// Same pattern again for ftpd.password, which lists only domain users, not groups.
    /// </summary>
    public void writeXlightPasswordConfigFile() {
      System.IO.StreamWriter writer = null;
      try {
        writer = new System.IO.FileInfo("ftpd.password").CreateText();
        foreach (ftpDomain domain in domainList) {
          domain.writePasswordConfig(writer);
        }
      }
      catch (System.IO.IOException e1) {
        MessageBox.Show(e1.Message);
      }
      catch (System.Exception e2) {
        MessageBox.Show(e2.Message);
      }
      finally {
        if (writer != null) {
          writer.Close();
        }
      }
    }
    /// <summary>
    /// Returns false for an empty path or when changing into XlightPath throws. The three writers
    /// catch their own exceptions, so a failure inside one of them is only shown and ret still
    /// becomes true.
    /// </summary>
    public bool writeXlightConfigFiles(string XlightPath) {
      bool ret = false;
      if (string.IsNullOrEmpty(XlightPath)) {
        return ret;
      }
      try {
        // The writers open bare file names, so all three files land in XlightPath; the current
        // directory stays there afterwards.
        System.IO.Directory.SetCurrentDirectory(XlightPath);
        writeXlightServerConfigFile();
        writeXlightUserConfigFile();
        writeXlightPasswordConfigFile();
        ret = true;
      }
      catch (System.IO.IOException e1) {
        MessageBox.Show(e1.Message);
      }
      catch (System.Exception e2) {
        MessageBox.Show(e2.Message);
      }
      return ret;
    }

    /// <summary>
    /// Reads ServUDaemon.ini from ServUPath into domainList in a single pass. Returns true only if
    /// the file opened and every line was handled without an exception. A malformed number on any
    /// line, for instance, ends the read with a message box and false, and whatever was added
    /// before it stays in domainList. The current directory is left at ServUPath.
    /// </summary>
    public bool readServUConfigFile(string ServUPath) {
      bool ret = false;
      if (string.IsNullOrEmpty(ServUPath)) {
        return ret;
      }
      System.IO.StreamReader reader = null;
      try {
        System.IO.Directory.SetCurrentDirectory(ServUPath);
        reader = System.IO.File.OpenText("ServUDaemon.ini");
        // Read all input
        string buf = null;
        // Read DOMAIN
        bool bGetDomain = false;
        while ((buf = reader.ReadLine()) != null) {
          // Lines are trimmed first, so indented keys and headers still match the StartsWith tests
          // below and every parser receives a trimmed line.
          buf = buf.Trim();
          // bGetDomain is true from the [DOMAINS] header until the next header, and only in that
          // span are DomainNNN= lines taken as domain definitions. Users and groups look their
          // domain up by id when their header is read, so the domain list has to come before them
          // in the file.
          if (buf.StartsWith("[DOMAINS]")) {
            bGetDomain = true;
          }
          else if (bGetDomain) {
            if (buf.StartsWith("[")) {
              // No Domain Keyword
              bGetDomain = false;
            }
            else if (buf.StartsWith("Domain")) {
              addNewDomain(buf);
            }
          }
          // We found new User or Group or Domain, setup it
          if (buf.StartsWith("[")) {
            // This also runs for the [DOMAINS] header and for any unknown header, so lines after
            // an unrecognised section reach no parser.
            currentUser = null;
            currentGroup = null;
            currentDomain = null;
            // A user or group whose domain id is not yet in domainList is not created; its current
            // pointer then stays null and the lines of its section are ignored.
            if (buf.StartsWith("[USER=")) {
              addNewUserToDomain(buf);
            }
            else if (buf.StartsWith("[GROUP=")) {
              addNewGroupToDomain(buf);
            }
            else if (buf.StartsWith("[Domain")) {
              // Domain sections are matched by name against the key of their DomainNNN= line; no
              // match leaves currentDomain null and the section is skipped.
              currentDomain = findCurrentDomain(buf);
            }
            // The header is not a key=value line, so it must not reach the parsers below.
            continue;
          }
          // The config belong to user
          if (currentUser != null) {
            parseUserConfig(buf);
          }
          // The config belong to domain
          else if (currentDomain != null) {
            parseDomainConfig(buf);
          }
          // The config belong to group
          else if (currentGroup != null) {
            parseGroupConfig(buf);
          }      
        }
        ret = true;
      }
      catch (System.IO.IOException e1) {
        MessageBox.Show(e1.Message);
      }
      catch (System.Exception e2) {
        MessageBox.Show(e2.Message);
      }
      finally {
        if (reader != null) {
          reader.Close();
        }
      }

      return ret;
    }



    /// <summary>
    /// Handles one key=value line inside a [USER=...] section. Keys are matched by prefix in the
    /// order below, and the value is the trimmed text after the first '='; lines without '=' are
    /// ignored. Number parsing throws on bad text, and readServUConfigFile catches it.
    /// </summary>
    private void parseUserConfig(string input) {
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      // Get value
      string value = input.Substring(epos + 1);
      value = value.Trim();

      if (input.StartsWith("HomeDir")) {
        currentUser.homeDir = value;
      }
      else if (input.StartsWith("Password")) {
        currentUser.password = value;
      }
      else if (input.StartsWith("Access")) {
        // the virtual path permission
        char[] delimiterChars = { '|' };
        string[] perms = value.Split(delimiterChars);
        if (perms.Length == 2) {
          // The home-dir test uses whatever HomeDir was read so far, ignoring case, so an Access
          // line that comes before HomeDir goes to the virtual-path branch instead.
          if (string.Compare(perms[0], currentUser.homeDir, true) == 0) {
            // find home dir real path
            string sPerm = perms[1].Replace('P', 'S').Replace('M', '-');
            // The permission letters were rewritten one character at a time, every 'P' to 'S' and
            // every 'M' to '-', so RWAMLCDP becomes RWA-LCDS.
            currentUser.homeDirPerm = sPerm.Trim();
          }
          else {
            // not home dir
            // find the user's domain
            ftpDomain pdomain = findDomainById(currentUser.domainid);
            // A non-home path is kept only when the user's domain has a VirPath entry whose real
            // directory equals this Access path, ignoring case, and all three derived strings are
            // non-empty.
            if (pdomain != null) {
              servuPath pathMap = pdomain.findServuPath(perms[0]);
              if (pathMap != null) {
                // Get virtual path for Serv-u
                string pathName = pathMap.getVirtualPath(currentUser.homeDir);
                // Get real path for Serv-u
                string pathRealDir = pathMap.getRealPath(currentUser.name);
                // Get path perm for Serv-u
                string sPerm = perms[1].Replace('P', 'S').Replace('M', '-');
                if (!string.IsNullOrEmpty(pathName) &&
                    !string.IsNullOrEmpty(pathRealDir) &&
                    !string.IsNullOrEmpty(sPerm)) {
                  // I found it!
                  currentUser.addVirtualPath(pathName, pathRealDir, sPerm);
                }
              }
            }
          }
        }
      }
      else if (input.StartsWith("Group")) {
        currentUser.group = value;
      }
      else if (input.StartsWith("TimeOut")) {
        // TimeOut and the plain counters below must fit a ushort; a value such as 70000, or a
        // negative one, throws and stops the read.
        currentUser.timeout = ushort.Parse(value);
      }
      else if (input.StartsWith("SpeedLimitDown")) {
        // just same as Serv-u transferring user's value
        currentUser.downloadSpeed = (ushort)(uint.Parse(value) / 1024u);
      }
      else if (input.StartsWith("SpeedLimitUp")) {
        // The value is divided by 1024 before narrowing, so 102400 becomes 100; a quotient above
        // 65535 keeps only its low 16 bits under the default unchecked cast. The download limit
        // above is converted the same way.
        currentUser.uploadSpeed = (ushort)(uint.Parse(value) / 1024u);
      }
      else if (input.StartsWith("SessionTimeOut")) {
        currentUser.sessionTimeout = ushort.Parse(value);
      }
      else if (input.StartsWith("MaxNrUsers")) {
        currentUser.maxUsers = ushort.Parse(value);
      }
      else if (input.StartsWith("MaxUsersLoginPerIP")) {
        currentUser.maxIPUsers = ushort.Parse(value);
      }
      else if (input.StartsWith("DiskQuota")) {
        // You can enabled quota when disable limit: value=0
        // but serv-u will do not anything i think 
        char[] delimiterChars = { '|' };
        // Only a three-field value is used. The first field switches quotas on when above zero,
        // and the second is divided by 1024, so 1|10485760|0 gives an enabled quota of 10240; the
        // third field is ignored.
        string[] disks = value.Split(delimiterChars);
        if (disks.Length == 3) {
          if (ushort.Parse(disks[0]) > 0) {
            currentUser.enableDiskQuota = true;
          }
          else {
            currentUser.enableDiskQuota = false;
          }
          currentUser.maxDiskQuota = (uint)(ulong.Parse(disks[1])/1024);
        }
      }
    }
    /// <summary>
    /// Handles key=value lines of a [DomainNNN] section. Only VirPath mappings and MaxNrUsers are
    /// kept; other keys fall through.
    /// </summary>
    private void parseDomainConfig(string input) {
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      string value = input.Substring(epos + 1);
      value = value.Trim();

      if (input.StartsWith("VirPath")) {
        char[] delimiterChars = { '|' };
        // Exactly three '|' fields are accepted. Later Access lines look the mapping up by its
        // first field, the real directory.
        string[] paths = value.Split(delimiterChars);
        // path like below
        // Virpath=path is like c:\abc|/abc|DIR
        if (paths.Length == 3) {
          // construct path
          servuPath path = new servuPath();
          path.realDir  = paths[0];
          path.mappedDir= paths[1];
          path.name     = paths[2];

          // add path to last domain
          currentDomain.addServuPath(path);
        }
      }

      else if (input.StartsWith("MaxNrUsers")) {
        // The domain's connection limit reaches ftpd.hosts only when it is non-zero.
        currentDomain.maxUsers = ushort.Parse(value);
      }
    }

    
    /// <summary>
    /// Only HomeDir and the Access lines of a group have an effect, read as for a user.
    /// </summary>
    private void parseGroupConfig(string input) {
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      string value = input.Substring(epos + 1);
      value = value.Trim();

      if (input.StartsWith("HomeDir")) {
        currentGroup.homeDir = value;
      }
      else if (input.StartsWith("Access")) {
        char[] delimiterChars = { '|' };
        string[] perms = value.Split(delimiterChars);
        if (perms.Length == 2) {
          // Unlike the user case, the permission is converted before the home-dir test, using the
          // same P-to-S and M-to-dash rewriting.
          string sPerm = perms[1].Replace('P', 'S').Replace('M', '-');
          if (string.Compare(perms[0], currentGroup.homeDir, true) == 0) {
            currentGroup.homeDirPerm = sPerm.Trim();
          }
          else {
            // not home dir, find the group's domain
            ftpDomain pdomain = findDomainById(currentGroup.domainid);
            if (pdomain != null) {
              servuPath pathMap = pdomain.findServuPath(perms[0]);
              if (pathMap != null) {
                // A group has no user name
                string pathName = pathMap.getVirtualPath(currentGroup.homeDir);
                // With no user name, getRealPath returns realDir unchanged, so a %USER% token
                // stays in the group's path.
                string pathRealDir = pathMap.getRealPath(null);
                if (!string.IsNullOrEmpty(pathName) &&
                    !string.IsNullOrEmpty(pathRealDir) &&
                    !string.IsNullOrEmpty(sPerm)) {
                  currentGroup.addVirtualPath(pathName, pathRealDir, sPerm);
                }
              }
            }
          }
        }
      }
    }


    
    /// <summary>
    /// Takes the text between the first '=' and the last ']', splits it at '|', and uses the first
    /// field as the user name and the second as the domain id; the sample above gives id 0. Extra
    /// fields are ignored. Fewer than two fields, a missing ']' or an unknown id create nothing,
    /// while a non-numeric id throws.
    /// </summary>
    private void addNewUserToDomain(string input) {
      // Get username and domain id for current user
      // Parse like this: [USER=nihao|0]
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      int rpos = input.LastIndexOf(']');
      if (rpos == -1 || rpos < epos) {
        return;
      }
      string value = input.Substring(epos + 1, rpos - epos - 1);
      // Seperate username and domain
      char[] delimiterChars = { '|' };
      string[] names = value.Split(delimiterChars);
      if (names.Length < 2) {
        return;
      }
      ushort domainid = ushort.Parse(names[1].Trim());
      // Find user's domain 
      ftpDomain domain = findDomainById(domainid);
      if (null == domain) {
        return;
      }
      // Create a user
      ftpUser user = new ftpUser();
      user.name = names[0].Trim();
      user.domainid = domainid;
      // Setting currentUser routes the rest of this section to parseUserConfig.
      currentUser = user;
      domain.addUser(user);
    }
    /// <summary>
    /// Mirrors addNewUserToDomain for [GROUP=name|id] headers and sets currentGroup, so the
    /// section's lines go to parseGroupConfig.
    /// </summary>
    private void addNewGroupToDomain(string input) {
      // Get username and domain id for current group
      // Parse like this: [GROUP=name|0]
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      int rpos = input.LastIndexOf(']');
      if (rpos == -1 || rpos < epos) {
        return;
      }
      string value = input.Substring(epos + 1, rpos - epos - 1);
      // Seperate username and domain
      char[] delimiterChars = { '|' };
      string[] names = value.Split(delimiterChars);
      if (names.Length < 2) {
        return;
      }
      ushort domainid = ushort.Parse(names[1].Trim());
      // Find user's domain 
      ftpDomain domain = findDomainById(domainid);
      if (null == domain) {
        return;
      }
      // Create a group 
      ftpGroup group = new ftpGroup();
      group.name = names[0].Trim();
      group.domainid = domainid;
      currentGroup = group;
      domain.addGroup(group);
    }

    /// <summary>
    /// Builds a domain from a DomainNNN=... line. The trimmed key becomes the name that [DomainNNN]
    /// headers are matched against, and of the '|' fields only positions 0 (address), 2 (port) and
    /// 4 (id) are read. The sample above gives port 21 and id 1. With three or four fields the id
    /// stays 0, and an empty or non-numeric fifth field throws.
    /// </summary>
    private void addNewDomain(string input) {
      int epos = input.IndexOf('=');
      if (epos == -1) {
        return;
      }
      // Seperate domain info
      // Parse like this:
      //Domain217=192.168.1.31|FTP0|21|0|1|0||||||||
      string key = input.Substring(0, epos);
      string value = input.Substring(epos + 1);
      key = key.Trim();
      value = value.Trim();
      char[] delimiterChars = { '|' };
      string[] values = value.Split(delimiterChars);

      // With fewer than three fields there is no port field, so no domain is added.
      if (values.Length < 3) {
        return;
      }
      
      // construct domain
      ftpDomain domain = new ftpDomain();
      domain.name = key;

      // The loop only picks out fixed positions. A domain is added even when the address or port
      // comes out empty; the writers later skip it.
      for (int i = 0; i < values.Length; i++) {
        // IP Addr
        if (0 == i) {
          domain.ip = values[i].Trim();
        }
        // Port
        else if (2 == i) {
          domain.port = values[i].Trim();
        }
        // Domain ID
        else if (4 == i) {
          domain.id = ushort.Parse(values[i].Trim());
        }
      }
      // add new domain to domain list
      domainList.Add(domain);
    }

    /// <summary>
    /// Returns the domain whose name equals the trimmed text between the first '[' and the last
    /// ']', compared case-sensitively, so [Domain217] finds the domain made from a Domain217= line;
    /// anything else gives null.
    /// </summary>
    private ftpDomain findCurrentDomain(string input) {
      // Parse config like this: [domain217]
      int epos = input.IndexOf('[');
      if (epos == -1) {
        return null;
      }
      int rpos = input.LastIndexOf(']');
      if (rpos == -1 || rpos < epos) {
        return null;
      }
      string value = input.Substring(epos + 1, rpos - epos - 1);
      return findDomainByName(value.Trim());
    }

    /// <summary>
    /// Linear search; with duplicate ids the first domain added wins.
    /// </summary>
    private ftpDomain findDomainById(ushort id) {
      foreach (ftpDomain domain in domainList) {
        if (domain.id == id) {
          return domain;
        }
      }
      return null;
    }
    /// <summary>
    /// Exact, case-sensitive name match; the first hit wins.
    /// </summary>
    private ftpDomain findDomainByName(string name) {
      foreach (ftpDomain domain in domainList) {
        if (domain.name == name) {
          return domain;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// One Serv-U domain, which becomes one &lt;virtualserver ip:port&gt; block in each Xlight file.
  /// It holds the users, groups and VirPath mappings parsed for it.
  /// </summary>
  public class ftpDomain {
    public List<ftpUser>      userList;
    public List<ftpGroup>     groupList;
    public List<servuPath>    servuPathList;
    
    // members
    private ushort _id;
    private string _name;
    private string _ip;
    private string _port;

    private ushort _maxUsers;

    public ftpDomain() {
      userList = new List<ftpUser>();
      groupList = new List<ftpGroup>();
      servuPathList = new List<servuPath>();
    }
    ~ftpDomain() {
      // free user list
      userList.Clear();
      // free group list
      groupList.Clear();
      // free serv-u path
      servuPathList.Clear();
    }
    public void addServuPath(servuPath path) {
      servuPathList.Add(path);
    }
    /// <summary>
    /// Matches on the real directory, ignoring case, and returns the first mapping found or null.
    /// </summary>
    public servuPath findServuPath(string realDir) {
      foreach(servuPath path in servuPathList) {
        if (string.Compare(path.realDir, realDir, true) == 0) {
          return path;
        }
      }
      return null;
    }
    public ushort id {
      get { return _id; }
      set { _id = value; }
    }
    public string name {
      get { return _name; }
      set { _name = value; }
    }
    public string ip {
      get { return _ip; }
      set { _ip = value; }
    }
    public string port {
      get { return _port; }
      set { _port = value; }
    }
    public ushort maxUsers {
      get { return _maxUsers; }
      set { _maxUsers = value; }
    }
    /// <summary>
    /// Skipped entirely when the address or port is missing, so neither its users nor its groups
    /// appear in ftpd.users. Users are written before groups.
    /// </summary>
    public void writeUserConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(ip)   ||
          string.IsNullOrEmpty(port)) {
        return;
      }

      writer.WriteLine(String.Format("<virtualserver {0}:{1}>", ip, port));
      writer.WriteLine("");

      foreach (ftpUser user in userList) {
        user.writeUserConfig(writer);
      }
      foreach (ftpGroup group in groupList) {
        group.writeGroupConfig(writer);
      }

      writer.WriteLine(String.Format("</virtualserver>"));
      writer.WriteLine("");
    }
    /// <summary>
    /// Writes only the server limit; a zero maxUsers means no MaxServerUsers line.
    /// </summary>
    public void writeServerConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(ip) ||
          string.IsNullOrEmpty(port)) {
        return;
      }
      writer.WriteLine(String.Format("<virtualserver {0}:{1}>", ip, port));
      // MaxUser
      if (0 != maxUsers) {
        writer.WriteLine("MaxServerUsers:{0}", maxUsers);
      }
      writer.WriteLine(String.Format("</virtualserver>"));
      writer.WriteLine("");
    }
    /// <summary>
    /// Only users are listed, and ftpUser.writePasswordConfig drops those without a password.
    /// </summary>
    public void writePasswordConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(ip) ||
          string.IsNullOrEmpty(port)) {
        return;
      }
      writer.WriteLine(String.Format("<virtualserver {0}:{1}>", ip, port));
      writer.WriteLine("");

      foreach (ftpUser user in userList) {
        user.writePasswordConfig(writer);
      }

      writer.WriteLine(String.Format("</virtualserver>"));
      writer.WriteLine("");
    }

    public void addUser(ftpUser user) {
      userList.Add(user);
    }
    public void addGroup(ftpGroup group) {
      groupList.Add(group);
    }
  }
  /// <summary>
  /// One Serv-U user with its Xlight settings; numeric fields left at zero count as unset when
  /// writing.
  /// </summary>
  public class ftpUser {
    public List<ftpVirtualPath> virtualPathList;
    // members
    private string _name;
    private string _password;
    private string _homeDir;
    private string _homeDirPerm;
    private ushort _domainid;

    private string _group;
    
    private ushort _timeout;
    private ushort _sessionTimeout;

    private ushort _uploadSpeed;
    private ushort _downloadSpeed;

    private ushort _maxUsers;
    private ushort _maxIPUsers;

    private bool   _enableDiskQuota;
    private uint   _maxDiskQuota;

    public ftpUser() {
      virtualPathList = new List<ftpVirtualPath>();
    }
    ~ftpUser() {
      virtualPathList.Clear();
    }

    public void addVirtualPath(string pathName, string realDir, string pathPerm) {
      ftpVirtualPath path = new ftpVirtualPath();
      path.pathName = pathName;
      path.realDir  = realDir;
      path.pathPerm = pathPerm;
      virtualPathList.Add(path);
    }
    public string name {
      get { return _name; }
      set { _name = value; }
    }
    public string password {
      get { return _password; }
      set { _password = value; }
    }

    public string homeDir {
      get { return _homeDir; }
      set { _homeDir = value; }
    }
    public string homeDirPerm {
      get { return _homeDirPerm; }
      set { _homeDirPerm = value; }
    }
    public ushort domainid {
      get { return _domainid; }
      set { _domainid = value; }
    }
    public string group {
      get { return _group; }
      set { _group = value; }
    }
    public ushort timeout {
      get { return _timeout; }
      set { _timeout = value; }
    }
    public ushort sessionTimeout {
      get { return _sessionTimeout; }
      set { _sessionTimeout = value; }
    }
    public ushort uploadSpeed {
      get { return _uploadSpeed; }
      set { _uploadSpeed = value; }
    }
    public ushort downloadSpeed {
      get { return _downloadSpeed; }
      set { _downloadSpeed = value; }
    }
    public ushort maxUsers {
      get { return _maxUsers; }
      set { _maxUsers = value; }
    }
    public ushort maxIPUsers {
      get { return _maxIPUsers; }
      set { _maxIPUsers = value; }
    }
    public bool enableDiskQuota {
      get { return _enableDiskQuota; }
      set { _enableDiskQuota = value; }
    }
    public uint maxDiskQuota {
      get { return _maxDiskQuota; }
      set { _maxDiskQuota = value; }
    }
    /// <summary>
    /// Gives name:password, or an empty string when either part is missing.
    /// </summary>
    public string printPasswordEntry() {
      if (!string.IsNullOrEmpty(name) &&
          !string.IsNullOrEmpty(password)) {
        return String.Format("{0}:{1}", name, password);
      }
      return string.Empty;
    }
    /// <summary>
    /// Maps homeDir to the root '/'; a homeDir of D:\ftp with perm RWA-LCDS prints VirtualPath:
    /// "/|D:\ftp|RWA-LCDS".
    /// </summary>
    public string printHomeDirEntry() {
      if (!string.IsNullOrEmpty(homeDir) &&
          !string.IsNullOrEmpty(homeDirPerm)) {
        return String.Format("VirtualPath: \"/|{0}|{1}\"", homeDir, homeDirPerm);
      }
      return string.Empty;
    }
    /// <summary>
    /// Writes one &lt;username&gt; block. Zero-valued settings are omitted, an empty password adds
    /// AllowNoPassword:yes, and MaxDiskQuota appears only when quotas are on and the size is
    /// non-zero.
    /// </summary>
    public void writeUserConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(name)) {
        return;
      }
      writer.WriteLine(String.Format("<username \"{0}\">", name));
      if (!string.IsNullOrEmpty(group)) {
        writer.WriteLine(String.Format("GroupName:{0}", group));
      }
      // No password
      if (string.IsNullOrEmpty(password)) {
        writer.WriteLine("AllowNoPassword:yes");
      }
      // Down Speed
      if (0 != downloadSpeed) {
        writer.WriteLine("MaxDownloadSpeed:{0}", downloadSpeed);
      }
      // Up Speed
      if (0 != uploadSpeed) {
        writer.WriteLine("MaxUploadSpeed:{0}", uploadSpeed);
      }
      // MaxUser
      if (0 != maxUsers) {
        writer.WriteLine("MaxConnections:{0}", maxUsers);
      }
      // MaxIPUser
      if (0 != maxIPUsers) {
        writer.WriteLine("MaxConnPerIP:{0}", maxIPUsers);
      }
      // MaxIdleTime
      if (0 != timeout) {
        writer.WriteLine("MaxIdleTimes:{0}", timeout);
      }
      // MaxSessionDuration
      if (0 != sessionTimeout) {
        writer.WriteLine("MaxSessionDuration:{0}", sessionTimeout);
      }
      // Quota 
      if (enableDiskQuota) {
        writer.WriteLine("EnableQuotas:yes");
        if (0 != maxDiskQuota) {
          writer.WriteLine("MaxDiskQuota:{0}", maxDiskQuota);
        }
      }
      // Home dir
      writer.WriteLine(printHomeDirEntry());
      // Other directories
      foreach (ftpVirtualPath path in virtualPathList) {
        // As with the home entry above, an incomplete path prints as an empty line rather than
        // being skipped.
        writer.WriteLine(path.printVirtualPath());
      }
      writer.WriteLine(String.Format("</username>"));
      writer.WriteLine("");
    }
    /// <summary>
    /// Users without a name or password get no entry in ftpd.password.
    /// </summary>
    public void writePasswordConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(name) ||
          string.IsNullOrEmpty(password)) {
        return;
      }
      writer.WriteLine(printPasswordEntry());
    }
  }
  /// <summary>
  /// A Serv-U group. Its homeDir and homeDirPerm are used while parsing Access lines, but only its
  /// name and virtual paths are written out.
  /// </summary>
  public class ftpGroup {
    public List<ftpVirtualPath> virtualPathList;

    // members
    private string _name;
    private string _homeDir;
    private string _homeDirPerm;

    private ushort _domainid;

    public ftpGroup() {
      virtualPathList = new List<ftpVirtualPath>();
    }
    ~ftpGroup() {
      virtualPathList.Clear();
    }

    public void addVirtualPath(string pathName, string realDir, string pathPerm) {
      ftpVirtualPath path = new ftpVirtualPath();
      path.pathName = pathName;
      path.realDir = realDir;
      path.pathPerm = pathPerm;
      virtualPathList.Add(path);
    }

    // property
    public string name {
      get { return _name; }
      set { _name = value; }
    }

    public string homeDir {
      get { return _homeDir; }
      set { _homeDir = value; }
    }
    public string homeDirPerm {
      get { return _homeDirPerm; }
      set { _homeDirPerm = value; }
    }
    public ushort domainid {
      get { return _domainid; }
      set { _domainid = value; }
    }

    public void writeGroupConfig(System.IO.StreamWriter writer) {
      if (string.IsNullOrEmpty(name)) {
        return;
      }
      writer.WriteLine(String.Format("<groupname \"{0}\">", name));

      // Other directories
      foreach (ftpVirtualPath path in virtualPathList) {
        writer.WriteLine(path.printVirtualPath());
      }
      writer.WriteLine(String.Format("</groupname>"));
      writer.WriteLine("");
    }
  }

  /// <summary>
  /// One extra directory mapping, printed as a VirtualPath line of the form name|realDir|perm.
  /// </summary>
  public class ftpVirtualPath {
    private string _pathName;
    private string _realDir;
    private string _pathPerm;

    public string pathName {
      get { return _pathName; }
      set { _pathName = value; }
    }
    public string realDir {
      get { return _realDir; }
      set { _realDir = value; }
    }
    public string pathPerm {
      get { return _pathPerm; }
      set { _pathPerm = value; }
    }
    /// <summary>
    /// Returns an empty string unless all three parts are set.
    /// </summary>
    public string printVirtualPath() {
      if (!string.IsNullOrEmpty(pathName) &&
          !string.IsNullOrEmpty(realDir) &&
          !string.IsNullOrEmpty(pathPerm)) {
        return String.Format("VirtualPath: \"{0}|{1}|{2}\"", pathName, realDir, pathPerm);
      }
      return string.Empty;
    }

  }

  /// <summary>
  /// One VirPath entry of a Serv-U domain. realDir is matched against Access paths and gives the
  /// real path; getVirtualPath turns mappedDir plus name into the virtual path.
  /// </summary>
  public class servuPath {
    private string _name;
    private string _realDir;
    private string _mappedDir;

    public string name {
      get { return _name; }
      set { _name = value; }
    }
    public string realDir {
      get { return _realDir; }
      set { _realDir = value; }
    }
    public string mappedDir {
      get { return _mappedDir; }
      set { _mappedDir = value; }
    }

    /// <summary>
    /// Uses the part of mappedDir after %HOME%, whose six characters are skipped, or else the part
    /// after the literal homePath. Backslashes become slashes, a leading slash is ensured, and name
    /// is appended as the last segment. Returns null when mappedDir contains neither %HOME% nor
    /// homePath.
    /// </summary>
    public string getVirtualPath(string homePath) {
      string path;
      int epos = mappedDir.IndexOf("%HOME%");
      if (-1 == epos) {
        // I cant fine %HOME%
        // using real home path, this way seldom used
        if (string.IsNullOrEmpty(homePath)) {
          return null;
        }
        // Without %HOME%, the home path must appear verbatim and in the same case. For example,
        // homePath D:\ftp with mappedDir D:\ftp\pub and name DIR yields /pub/DIR/.
        epos = mappedDir.IndexOf(homePath);
        if (-1 == epos) {
          return null;
        }
        path = mappedDir.Substring(epos + homePath.Length);
      }
      else {
        path = mappedDir.Substring(epos + 6);
      }
      path = path.Replace('\\', '/');
      epos = path.IndexOf('/');
      // IndexOf returns -1 for an empty remainder, so a bare %HOME% also gets a leading slash and
      // ends as /name/.
      if (0 != epos) {
        path = "/" + path;
      }
      // One slash separates the mapped part from the path name.
      // Example: mappedDir "%HOME%/pub/" with name "DIR" gives "/pub/DIR/".
      if (!path.EndsWith("/")) {
        path = path + "/";
      }
      path = path + name;
      // After the name is appended, a trailing slash is added again unless the result already ends
      // with one.
      int rpos = path.LastIndexOf('/');
      if (rpos != path.Length - 1) {
        path = path + "/";
      }
      return path;
    }
    /// <summary>
    /// Returns realDir with every %USER% replaced by the user name, so D:\ftp\%USER% for user guest
    /// gives D:\ftp\guest. An empty or null name returns realDir unchanged.
    /// </summary>
    public string getRealPath(string username) {
      if (string.IsNullOrEmpty(username)) {
        return realDir;
      }
      // %USER% in realDir is replaced by the user name.
      int epos = realDir.IndexOf("%USER%");
      if (-1 == epos) {
        return realDir;
      }
      return realDir.Replace("%USER%", username);
    }
  }
}
