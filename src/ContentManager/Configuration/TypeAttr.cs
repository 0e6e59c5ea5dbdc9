using System.Collections.Generic;

namespace ContentManager.Configuration
{
    /// <summary>
    /// What a content type depends on and how it may be loaded.
    /// </summary>
    public class TypeAttr
    {
        public TypeAttr(IList<string> internalDependency, IList<string> externalDependency, IList<string> legacy, bool isReadOnly)
        {
            InternalDependency = internalDependency;
            ExternalDependency = externalDependency;
            Legacy = legacy;
            IsReadOnly = isReadOnly;
            IsLoadAllowed = true;
        }

        /// <summary>
        /// Folders linked into the type's own folder.
        /// </summary>
        public IList<string> InternalDependency { get; private set; }
        /// <summary>
        /// Folders that stand beside the type's folder.
        /// </summary>
        public IList<string> ExternalDependency { get; private set; }
        /// <summary>
        /// Old names of the type's folder.
        /// </summary>
        public IList<string> Legacy { get; private set; }
        public bool IsLoadAllowed { get; private set; }
        public bool IsReadOnly { get; private set; }
    }
}
