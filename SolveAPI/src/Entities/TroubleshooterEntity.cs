/*
 * Describes one troubleshooter through four settable properties: name, description, elevation flag
 * and action string.
 */
using System;

namespace SolveAPI.Entities
{
    public class TroubleshooterEntity
    {
        public TroubleshooterEntity()
        {
        }

        /// <summary>
        /// The parameter order differs from the property order: the elevation flag comes third,
        /// before the action.
        /// </summary>
        public TroubleshooterEntity(string strName, string strDesc, bool resElevation, string strAction)
        {
            Name = strName;
            Description = strDesc;
            Action = strAction;
            RequiresElevation = resElevation;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool RequiresElevation { get; set; }

        public string Action { get; set; }
    }
}
