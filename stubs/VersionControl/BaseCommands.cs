// Stand-in for the version-control client's commands: not the real client. See README.md, and
// Workspace.cs for where it keeps what it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The client's operations on files in workspaces. Arguments named ignored are the client's
    /// own options; the stand-in takes no notice of them.
    /// </summary>
    public interface IBaseCommands
    {
        WorkspaceInfo GetWorkspaceFromPath(string path);

        WorkspaceRevisionInfo GetWorkspaceRevisionInfoFromPath(string path);

        // Adds the private paths, which end controlled and checked out; gives those paths.
        string[] Add(string[] paths);

        CheckInResult CheckIn(CheckInParams checkinParams, string ignored1, string ignored2);

        WkTriggerResult CheckOut(string[] paths, string ignored1, bool ignored2, bool ignored3);

        // Gives the paths left as they were because they differ from their loaded revision.
        IList Update(string path, UpdateFlags flags);

        // The item's revisions, oldest first, and its checked-out revision when it has one.
        RevisionInfo[] GetHistory(string path);

        // Writes the revision that a spec "rev:ITEM#br:BRANCH#N" names to the path.
        void GetRevisionDataToFile(string revisionSpec, string path);
    }

    public class BaseCommandsImpl : IBaseCommands
    {
        public BaseCommandsImpl(bool ignored)
        {
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return Workspace.Find(path);
        }

        public WorkspaceRevisionInfo GetWorkspaceRevisionInfoFromPath(string path)
        {
            Workspace wk = Workspace.Connect(path);
            Workspace.Loaded loaded;
            if (wk == null || !wk.ReadLoaded().TryGetValue(wk.ItemOf(path), out loaded))
                return null;

            return RevisionInfoOf(path, loaded);
        }

        public string[] Add(string[] paths)
        {
            List<string> added = new List<string>();
            foreach (string path in paths)
            {
                Workspace wk = Connect(path);
                Dictionary<string, Workspace.Loaded> loaded = wk.ReadLoaded();
                if (loaded.ContainsKey(wk.ItemOf(path)))
                    continue;

                loaded[wk.ItemOf(path)] = new Workspace.Loaded
                {
                    CheckedOut = true,
                    CheckoutDate = DateTime.Now
                };
                wk.WriteLoaded(loaded);
                added.Add(path);
            }
            return added.ToArray();
        }

        public CheckInResult CheckIn(CheckInParams checkinParams, string ignored1, string ignored2)
        {
            CheckInResult result = new CheckInResult();
            result.Items = new CheckInItemResult[checkinParams.paths.Length];
            long changeset = -1;

            for (int i = 0; i < checkinParams.paths.Length; i++)
            {
                result.Items[i] = new CheckInItemResult();
                try
                {
                    result.Items[i].wkRevInfo = CheckIn(checkinParams.paths[i], checkinParams, ref changeset);
                }
                catch (Exception ex)
                {
                    result.Items[i].ex = ex as CmException
                        ?? new CmException("CHECKIN_FAILED", checkinParams.paths[i], ex.Message);
                }
            }
            return result;
        }

        // All the paths of one check-in share its changeset, numbered when the first is stored.
        WorkspaceRevisionInfo CheckIn(string path, CheckInParams checkinParams, ref long changeset)
        {
            Workspace wk = Connect(path);
            string item = wk.ItemOf(path);
            Dictionary<string, Workspace.Loaded> loaded = wk.ReadLoaded();
            Workspace.Loaded current;
            if (!loaded.TryGetValue(item, out current) || !current.CheckedOut)
                throw new CmException("NOT_CHECKED_OUT", path);

            List<RevisionInfo> revisions = wk.ReadRevisions();
            RevisionInfo newest = Newest(revisions, item);
            int newestNumber = newest == null ? 0 : newest.RevisionNumber;
            if (newestNumber != current.Revision)
                throw new CmException("NEWER_REVISION_EXISTS", path, newestNumber);

            if (changeset < 0)
                changeset = revisions.Select(r => r.Changeset).DefaultIfEmpty(0).Max() + 1;

            RevisionInfo rev = new RevisionInfo
            {
                Item = item,
                BranchName = Workspace.BRANCH,
                RevisionNumber = current.Revision + 1,
                Changeset = changeset,
                Comment = checkinParams.comment,
                Owner = Environment.UserName,
                Date = DateTime.Now
            };
            wk.AddRevision(rev, path);

            current.Revision = rev.RevisionNumber;
            current.CheckedOut = (checkinParams.flags & CheckInFlags.KeepItemsCheckedOut) != 0;
            current.CheckoutDate = DateTime.Now;
            wk.WriteLoaded(loaded);

            return RevisionInfoOf(path, current);
        }

        public WkTriggerResult CheckOut(string[] paths, string ignored1, bool ignored2, bool ignored3)
        {
            WkTriggerResult result = new WkTriggerResult();
            result.WkRevs = new WorkspaceRevisionInfo[paths.Length];

            for (int i = 0; i < paths.Length; i++)
            {
                Workspace wk = Connect(paths[i]);
                Dictionary<string, Workspace.Loaded> loaded = wk.ReadLoaded();
                Workspace.Loaded current;
                if (!loaded.TryGetValue(wk.ItemOf(paths[i]), out current))
                    throw new CmException("NOT_CONTROLLED", paths[i]);

                if (!current.CheckedOut)
                {
                    current.CheckedOut = true;
                    current.CheckoutDate = DateTime.Now;
                    wk.WriteLoaded(loaded);
                }
                result.WkRevs[i] = RevisionInfoOf(paths[i], current);
            }
            return result;
        }

        public IList Update(string path, UpdateFlags flags)
        {
            ArrayList left = new ArrayList();
            Workspace wk = Connect(path);
            string item = wk.ItemOf(path);
            Dictionary<string, Workspace.Loaded> loaded = wk.ReadLoaded();
            Workspace.Loaded current;

            // Private and checked-out files are not updated.
            if (!loaded.TryGetValue(item, out current) || current.CheckedOut)
                return left;

            List<RevisionInfo> revisions = wk.ReadRevisions();
            RevisionInfo newest = Newest(revisions, item);
            if (newest == null || newest.RevisionNumber == current.Revision)
                return left;

            RevisionInfo had = revisions.FirstOrDefault(
                r => r.Item == item && r.RevisionNumber == current.Revision);
            if ((flags & UpdateFlags.Force) == 0 && File.Exists(path)
                && (had == null || !File.ReadAllBytes(path).SequenceEqual(File.ReadAllBytes(wk.ContentOf(had)))))
            {
                left.Add(path);
                return left;
            }

            File.Copy(wk.ContentOf(newest), path, true);
            current.Revision = newest.RevisionNumber;
            wk.WriteLoaded(loaded);
            return left;
        }

        public RevisionInfo[] GetHistory(string path)
        {
            Workspace wk = Connect(path);
            string item = wk.ItemOf(path);
            List<RevisionInfo> history = wk.ReadRevisions().Where(r => r.Item == item).ToList();

            // The checked-out revision has no number of its own yet: it carries those of the
            // revision it was checked out from.
            Workspace.Loaded current;
            if (wk.ReadLoaded().TryGetValue(item, out current) && current.CheckedOut)
            {
                RevisionInfo from = history.FirstOrDefault(r => r.RevisionNumber == current.Revision);
                history.Add(new RevisionInfo
                {
                    CheckedOut = true,
                    BranchName = Workspace.BRANCH,
                    RevisionNumber = current.Revision,
                    Changeset = from == null ? 0 : from.Changeset,
                    Comment = "",
                    Owner = Environment.UserName,
                    Date = current.CheckoutDate
                });
            }
            return history.ToArray();
        }

        public void GetRevisionDataToFile(string revisionSpec, string path)
        {
            int branchAt = revisionSpec.LastIndexOf("#br:");
            int numberAt = revisionSpec.LastIndexOf('#');
            int number;
            if (!revisionSpec.StartsWith("rev:") || branchAt < 0 || numberAt <= branchAt
                || !int.TryParse(revisionSpec.Substring(numberAt + 1), out number))
                throw new CmException("INVALID_REVISION_SPEC", revisionSpec);

            string itemPath = revisionSpec.Substring(4, branchAt - 4);
            string branch = revisionSpec.Substring(branchAt + 4, numberAt - branchAt - 4);
            Workspace wk = Connect(itemPath);
            RevisionInfo rev = wk.ReadRevisions().FirstOrDefault(r => r.Item == wk.ItemOf(itemPath)
                && r.BranchName == branch && r.RevisionNumber == number);
            if (rev == null)
                throw new CmException("REVISION_NOT_FOUND", revisionSpec);

            File.Copy(wk.ContentOf(rev), path, true);
        }

        static Workspace Connect(string path)
        {
            Workspace wk = Workspace.Connect(path);
            if (wk == null)
                throw new CmException("NOT_IN_WORKSPACE", path);
            return wk;
        }

        static RevisionInfo Newest(List<RevisionInfo> revisions, string item)
        {
            return revisions.Where(r => r.Item == item).OrderBy(r => r.RevisionNumber).LastOrDefault();
        }

        static WorkspaceRevisionInfo RevisionInfoOf(string path, Workspace.Loaded loaded)
        {
            WorkspaceRevisionInfo info = new WorkspaceRevisionInfo();
            info.wkPath = path;
            info.RevInfo = new RevisionInfo();
            info.RevInfo.CheckedOut = loaded.CheckedOut;
            return info;
        }
    }

    public static class BaseServices
    {
        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
