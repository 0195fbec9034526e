/*
 * Part of SilverTranslation holding one term's translation in a language, together with when it
 * was last used and when and by whom it was last modified.
 */
using System;
using System.Data.Common;
using System.Security.Claims;

using Silver.Core;
using Silver.WebServices;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    public partial class SilverTranslation
    {
        public string Token { get; set; }
        public string Language { get; set; }
        public int TermId { get; set; }
        public string Term { get; set; }
        public string Translation { get; set; }
        public DateTime UsedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
    }
}
