// Stand-in for the version-control client's workspaces and its server: not the real client. See
// README.md. A workspace is a folder whose root holds the file .vcworkspace, one line naming the
// repository folder that serves it. What the workspace has loaded and checked out is kept in the
// file .vcloaded beside it, so a plain copy of the folder is a second workspace at the same
// revisions. The repository folder holds the file "revisions", a line a revision, and a file with
// the content of each revision.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class Workspace : WorkspaceInfo
    {
        internal const string CONFIG_FILE = ".vcworkspace";
        internal const string BRANCH = "/main";
        const string LOADED_FILE = ".vcloaded";
        const string REVISIONS_FILE = "revisions";

        readonly string mRoot;
        readonly string mRepository;

        Workspace(string root)
        {
            mRoot = root;
            mRepository = File.ReadAllText(Path.Combine(root, CONFIG_FILE)).Trim();
        }

        /// <summary>
        /// The workspace whose root is the path's folder or one above it; null for any other path.
        /// </summary>
        internal static Workspace Find(string path)
        {
            for (string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                 dir != null;
                 dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, CONFIG_FILE)))
                    return new Workspace(dir);
            }
            return null;
        }

        /// <summary>
        /// As Find, for a call that needs the server: its repository folder must exist.
        /// </summary>
        internal static Workspace Connect(string path)
        {
            Workspace wk = Find(path);
            if (wk != null && !Directory.Exists(wk.mRepository))
                throw new CmException("INVALID_SERVER", wk.mRepository);
            return wk;
        }

        /// <summary>
        /// The path relative to the workspace root: the item's name in the repository.
        /// </summary>
        internal string ItemOf(string path)
        {
            return Path.GetFullPath(path).Substring(mRoot.Length + 1).Replace('\\', '/');
        }

        internal class Loaded
        {
            // 0 until the item's first check-in.
            internal int Revision;
            internal bool CheckedOut;
            internal DateTime CheckoutDate;
        }

        internal Dictionary<string, Loaded> ReadLoaded()
        {
            Dictionary<string, Loaded> loaded = new Dictionary<string, Loaded>();
            string file = Path.Combine(mRoot, LOADED_FILE);
            if (!File.Exists(file))
                return loaded;

            foreach (string[] f in File.ReadAllLines(file).Select(line => line.Split('\t')))
            {
                loaded[f[0]] = new Loaded
                {
                    Revision = int.Parse(f[1]),
                    CheckedOut = f[2] == "1",
                    CheckoutDate = new DateTime(long.Parse(f[3]))
                };
            }
            return loaded;
        }

        internal void WriteLoaded(Dictionary<string, Loaded> loaded)
        {
            File.WriteAllLines(Path.Combine(mRoot, LOADED_FILE), loaded.Select(p => string.Join("\t",
                p.Key, p.Value.Revision, p.Value.CheckedOut ? "1" : "0", p.Value.CheckoutDate.Ticks)));
        }

        internal List<RevisionInfo> ReadRevisions()
        {
            string file = Path.Combine(mRepository, REVISIONS_FILE);
            if (!File.Exists(file))
                return new List<RevisionInfo>();

            return File.ReadAllLines(file).Select(line => line.Split('\t')).Select(f => new RevisionInfo
            {
                Item = f[0],
                BranchName = BRANCH,
                RevisionNumber = int.Parse(f[1]),
                Changeset = long.Parse(f[2]),
                Date = new DateTime(long.Parse(f[3])),
                Owner = f[4],
                Comment = Uri.UnescapeDataString(f[5])
            }).ToList();
        }

        /// <summary>
        /// Stores the file's content as the revision and records the revision.
        /// </summary>
        internal void AddRevision(RevisionInfo rev, string path)
        {
            File.Copy(path, ContentOf(rev), true);
            File.AppendAllText(Path.Combine(mRepository, REVISIONS_FILE), string.Join("\t",
                rev.Item, rev.RevisionNumber, rev.Changeset, rev.Date.Ticks, rev.Owner,
                Uri.EscapeDataString(rev.Comment ?? "")) + Environment.NewLine);
        }

        internal string ContentOf(RevisionInfo rev)
        {
            return Path.Combine(mRepository, Uri.EscapeDataString(rev.Item + "#" + rev.RevisionNumber));
        }
    }
}
