using ContentManager.Configuration;
using System.IO;

namespace DataProxy
{
    /// <summary>
    /// Folder copies shared by the strategies.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Copies the folder tree, overwriting; does nothing when src is missing.
        /// </summary>
        public static void DeepCopyDir(DirectoryInfo src, DirectoryInfo dst)
        {
            if (!src.Exists)
                return;
            dst.Create();
            foreach (FileInfo file in src.GetFiles())
                file.CopyTo(Path.Combine(dst.FullName, file.Name), true);
            foreach (DirectoryInfo dir in src.GetDirectories())
                DeepCopyDir(dir, new DirectoryInfo(Path.Combine(dst.FullName, dir.Name)));
        }

        /// <summary>
        /// Copies the type's folder from srcRoot into dstRoot.
        /// </summary>
        public static void MakePrimaryDir(DirectoryInfo srcRoot, DirectoryInfo dstRoot, GlobalTypes.eType type, bool readOnly)
        {
            CopyDir(srcRoot, dstRoot, GlobalInfo.LookUp[type], readOnly);
        }

        /// <summary>
        /// Copies each external dependency folder of the type found in srcDir into dstRoot.
        /// </summary>
        public static void MakeAuxiliaryDirs(DirectoryInfo srcDir, DirectoryInfo dstRoot, GlobalTypes.eType type, bool readOnly)
        {
            foreach (string dependency in GlobalInfo.Dict[type].ExternalDependency)
                CopyDir(srcDir, dstRoot, dependency, readOnly);
        }

        /// <summary>
        /// Copies each internal dependency folder that stands at root into the folders of the types
        /// that need it; one already there is replaced only when overwrite is true.
        /// </summary>
        public static void LinkIntDirs(DirectoryInfo root, bool overwrite)
        {
            foreach (var pair in GlobalInfo.Dict)
            {
                var typeDir = new DirectoryInfo(Path.Combine(root.FullName, GlobalInfo.LookUp[pair.Key]));
                if (!typeDir.Exists)
                    continue;
                foreach (string dependency in pair.Value.InternalDependency)
                {
                    var target = new DirectoryInfo(Path.Combine(typeDir.FullName, dependency));
                    if (overwrite || !target.Exists)
                        DeepCopyDir(new DirectoryInfo(Path.Combine(root.FullName, dependency)), target);
                }
            }
        }

        private static void CopyDir(DirectoryInfo srcRoot, DirectoryInfo dstRoot, string name, bool readOnly)
        {
            var dst = new DirectoryInfo(Path.Combine(dstRoot.FullName, name));
            DeepCopyDir(new DirectoryInfo(Path.Combine(srcRoot.FullName, name)), dst);
            if (readOnly && dst.Exists)
            {
                foreach (FileInfo file in dst.GetFiles("*", SearchOption.AllDirectories))
                    file.IsReadOnly = true;
            }
        }
    }
}
