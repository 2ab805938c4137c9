/*
 * Wraps one Transfer for a view. When built from one, it also builds four chart sets from it:
 * pallet totals, pick totals, drop totals and cadence.
 */
using Newtonsoft.Json;
using IoT_Web.Charts;
using IoT_Web.Maquines;

namespace IoT_Web.Models.Maquines
{
    public class TransferModel : BaseViewModel
    {
        #region Propietats
        public Transfer Transfer { get; set; }
        #endregion

        #region Propietats vistes

        public ConjuntProductesTotalsTransferCharts ChartPaletsTotals
        {
            get;
        }

        public ConjuntAgafadesTotalsTransferCharts ChartAgafadesTotals
        {
            get;
        }

        public ConjuntDeixadesTotalsTransferCharts ChartDeixadesTotals
        {
            get;
        }

        public ConjuntCadenciesTransferCharts ChartCadencia
        {
            get;
        }

        #endregion

        #region Constructor
        /// <summary>
        /// The chart properties are get-only, so they stay null on this path and only Transfer can
        /// be set afterwards.
        /// </summary>
        public TransferModel()
        {
        }

        public TransferModel(Transfer transfer)
        {
            this.Transfer = transfer;
            // All four chart sets read the stored Transfer, which must be assigned first.
            this.ChartPaletsTotals = new ConjuntProductesTotalsTransferCharts(this.Transfer);
            this.ChartAgafadesTotals = new ConjuntAgafadesTotalsTransferCharts(this.Transfer);
            this.ChartDeixadesTotals = new ConjuntDeixadesTotalsTransferCharts(this.Transfer);
            this.ChartCadencia = new ConjuntCadenciesTransferCharts(this.Transfer);
        }
        #endregion
    }
}
