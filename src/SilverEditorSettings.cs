using System;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Editor rights of a partner for one CMS solution.
    /// </summary>
    public class SilverEditorSettings
    {
        public Guid SolutionID;

        /// <summary>
        /// Name of the CMS solution
        /// </summary>
        public string SolutionName;

        /// <summary>
        /// Value indication whether the partner is an editor
        /// </summary>
        public bool IsEditor
        {
            // Any one of the four flags is enough to make the partner an editor.
            get { return (IsSolutionPartner || IsPortalEditor || IsSolutionEditor || IsDatabaseEditor); }
        }

        /// <summary>
        /// Value indication whether the partner is a solution partner
        /// </summary>
        public bool IsSolutionPartner = false;

        /// <summary>
        /// Value indication whether the partner is a portal editor
        /// </summary>
        public bool IsPortalEditor = false;

        /// <summary>
        /// Value indication whether the partner is a editor for this solution
        /// </summary>
        public bool IsSolutionEditor = false;

        /// <summary>
        /// Value indication whether the partner is a database editor
        /// </summary>
        public bool IsDatabaseEditor = false;
    }
    public class SilverEditorSessionSettings : SilverEditorSettings
    {
    }
}
