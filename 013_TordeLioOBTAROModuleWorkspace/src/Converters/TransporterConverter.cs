/*
 * Supplies the active transporters usable for a ticket, taken from PickListData.Transporters.
 * IsWaterTicket picks the kind, 1 for water and 0 for oil; a non-blank IsFromLactTicket forces
 * oil. A null IsWaterTicket or a missing transporter list gives an empty list.
 */
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TransporterConverter : IValueConverter
    {
        public long? IsWaterTicket { get; set; }
        public string IsFromLactTicket { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var transporters = PickListData.Transporters;
            var ticketType = string.Empty;

            if (!string.IsNullOrWhiteSpace(IsFromLactTicket))
            {
                // The override is written into IsWaterTicket itself, so it stays on this converter
                // instance for later conversions.
                IsWaterTicket = 0;
            }

            if (!IsWaterTicket.HasValue)
            {
                return new List<TicketTransporter>();
            }

            if (IsWaterTicket == 1)
            {
                ticketType = "Water";
            }
            else if (IsWaterTicket == 0)
            {
                ticketType = "Oil";
            }
            if (transporters != null)
            {
                // Any IsWaterTicket other than 0 or 1 leaves ticketType empty and so falls to the
                // water filter; for example 2 returns water transporters.
                if (ticketType.Equals("Oil"))
                    return transporters.Where(x => x.IsActive.Value && x.IsForOil.Value);
                else
                    return transporters.Where(x => x.IsActive.Value && x.IsForWater.Value);
            }
            else
            {
                return new List<TicketTransporter>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
