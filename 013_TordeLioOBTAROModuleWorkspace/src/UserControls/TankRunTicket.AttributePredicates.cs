using System.Windows.Controls;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket : UserControl
    {
        #region Attribute Predicates
        /// <summary>
        /// Check whether given attribute is selected and not banned for water.
        /// </summary>
        private bool CheckFor(AttributeInfo x)
        {
            // A null IsSelected counts as unselected, and only the value 1 counts as selected.
            if (x.IsSelected.HasValue && x.IsSelected.Value.Equals(1L))
            {
                // The name is lower-cased before lookup, so the ban list must hold lower-case
                // names. A null AttributeName throws here.
                return (!waterAttributesToBeBanned.Contains(x.AttributeName.ToLower()));
            }

            return false;
        }

        /// <summary>
        /// Check whether given attribute is selected and not banned for oil.
        /// </summary>
        private bool CheckFor_(AttributeInfo x)
        {
            if (x.IsSelected.HasValue && x.IsSelected.Value.Equals(1L))
            {
                return (!oilAttributesToBeBanned.Contains(x.AttributeName.ToLower()));
            }

            return false;
        }

        /// <summary>
        /// Check whether given attribute belongs to the entity view of the current reading type.
        /// </summary>
        private bool NotAvailableInCurrentRead(AttributeInfo a)
        {
            // Returns true when the view IDs match. Both sides are cast to long so Equals compares
            // values of one type.
            return ((long)a.EntityViewID).Equals((long)_rdngType.EntityViewID);
        }
        #endregion

    }
}
