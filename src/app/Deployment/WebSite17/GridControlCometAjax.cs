/*
 * Keeps one shared table of cells per control ID and long-polls it to browsers. The page renders
 * the table, then its script sends back the version it saw, and the server holds that request
 * until an update bumps the version. Cell edits run under the grid's lock, and each answer is
 * "version|html", whose version the script sends in its next request.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BK.Util
{
    /// <summary>
    /// A grid that pushes its cells to every browser that shows it, COMET style: the page's script
    /// sends a client callback that the server holds open until the next DynUpdateAllClients.
    /// The cells and the waiting clients are shared by every instance with the same ID.
    /// </summary>
    public class GridControlCometAjax : WebControl, ICallbackEventHandler
    {
        private class Grid
        {
            public Table Cells = new Table();
            public int Version;
        }

        /// <summary>
        /// Static and keyed by ID, so every instance and request with that ID shares one Grid; a
        /// null ID fails because Dictionary rejects null keys.
        /// </summary>
        private static readonly Dictionary<string, Grid> grids = new Dictionary<string, Grid>();
        private int clientVersion;

        public GridControlCometAjax() : base(HtmlTextWriterTag.Div)
        {
        }

        private Grid DynGrid
        {
            get
            {
                lock (grids)
                {
                    Grid grid;
                    if (!grids.TryGetValue(ID, out grid))
                        grids[ID] = grid = new Grid();
                    return grid;
                }
            }
        }

        public void LoadControl(Page page)
        {
            // On error the script retries after one second with version -1, which a version
            // counted up from 0 does not match, so the retry is answered at once.
            page.ClientScript.RegisterClientScriptBlock(GetType(), "DynGrid",
                "var DynGrid = {};\n" +
                "function DynGridNext(id, v, ms) { setTimeout(function () { DynGrid[id](v); }, ms); }\n" +
                "function DynGridShow(r, id) { var i = r.indexOf('|'); document.getElementById(id).innerHTML = r.substring(i + 1); DynGridNext(id, r.substring(0, i), 0); }\n" +
                "function DynGridRetry(e, id) { DynGridNext(id, -1, 1000); }\n", true);
            // The first request carries the version rendered into this page, so it waits for the
            // next change instead of resending the same table.
            page.ClientScript.RegisterStartupScript(GetType(), ClientID,
                "DynGrid['" + ClientID + "'] = function (v) { " +
                page.ClientScript.GetCallbackEventReference(this, "v", "DynGridShow", "'" + ClientID + "'", "DynGridRetry", true) +
                "; };\nDynGrid['" + ClientID + "'](" + DynGrid.Version + ");\n", true);
        }

        public void DynModifyTableItem(int row, int column, string text, bool updateAllClients)
        {
            lock (DynGrid)
                DynCell(row, column).Text = text;
            if (updateAllClients)
                DynUpdateAllClients();
        }

        public void DynModifyTableItemColor(int row, int column, Color color, bool updateAllClients)
        {
            lock (DynGrid)
                DynCell(row, column).ForeColor = color;
            if (updateAllClients)
                DynUpdateAllClients();
        }

        /// <summary>
        /// Grows the table with empty rows and cells, e.g. row 2, column 1 on an empty table adds
        /// three rows, then two cells to the third; callers hold the grid's lock.
        /// </summary>
        private TableCell DynCell(int row, int column)
        {
            TableRowCollection rows = DynGrid.Cells.Rows;
            while (rows.Count <= row)
                rows.Add(new TableRow());
            while (rows[row].Cells.Count <= column)
                rows[row].Cells.Add(new TableCell());
            return rows[row].Cells[column];
        }

        public void DynUpdateAllClients()
        {
            Grid grid = DynGrid;
            lock (grid)
            {
                // The increment marks every client's table as stale, and PulseAll wakes the
                // requests parked in GetCallbackResult.
                grid.Version++;
                Monitor.PulseAll(grid);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            lock (DynGrid)
                DynGrid.Cells.RenderControl(writer);
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            // ASP.NET calls this before GetCallbackResult in the same request; a non-integer
            // argument throws, which sends the browser to DynGridRetry.
            clientVersion = int.Parse(eventArgument);
        }

        // Held until the grid changes (or 30 s pass); a client that is behind is answered at once.
        public string GetCallbackResult()
        {
            Grid grid = DynGrid;
            StringWriter html = new StringWriter();
            lock (grid)
            {
                if (grid.Version == clientVersion)
                    Monitor.Wait(grid, 30000);
                RenderContents(new HtmlTextWriter(html));
                return grid.Version + "|" + html;
            }
        }
    }
}
