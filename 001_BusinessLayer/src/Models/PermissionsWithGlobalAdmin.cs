/*
 * Combines a global admin flag with the list of grouped permission models.
 */
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class PermissionsWithGlobalAdmin
    {
        public bool IsGlobalAdmin { get; set; }
        public List<PermissionsModelGroupped> PermissionsModelList { get; set; }
    }
}
