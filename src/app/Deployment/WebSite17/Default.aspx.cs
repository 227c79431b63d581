/*
 * Code-behind for a page that shows two live grid controls and feeds them random numbers from
 * background threads. Every request binds both grids to the page. A static flag, checked under a
 * lock, lets only the first load start the two worker threads for the app domain. Each worker
 * seeds its grid's 5x5 area and pushes it to clients. It then loops forever: sleep a random time,
 * write a few cells, color each cell green or red by comparing it with the previous value, and
 * push the update. Both workers draw from the one shared static Random.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Threading;

namespace Test
{
    public partial class _Default : System.Web.UI.Page 
    {
        /// <summary>
        /// Assigned only on the page instance whose load starts the workers; on later requests
        /// these fields stay null.
        /// </summary>
        private Thread thValue;
        private Thread thValue1;
        static Random randomNo = new Random();
        private static readonly object workerLock = new object();
        /// <summary>
        /// Static, so it spans every page instance. Once set, later loads return before creating
        /// threads.
        /// </summary>
        private static bool workersStarted;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before the early return, so every request's controls are bound to its page even
            // after the workers are running.
            GridControlCometAjax1.LoadControl(this);
            GridControlCometAjax2.LoadControl(this);
            Title = "Sample: COMET based GridControlCometAjax Custom Control.  This is ASP.Net based custom control.";
            
            // The check and the set happen together under the lock, so two simultaneous first
            // requests cannot both start workers.
            lock (workerLock)
            {
                if (workersStarted)
                    return;
                workersStarted = true;
            }

            thValue = new Thread(new ThreadStart(ThreadProc));
            thValue1 = new Thread(new ThreadStart(ThreadProc1));
            // Background threads do not keep the process alive, so these endless loops end when it
            // shuts down.
            thValue.IsBackground = true;
            thValue1.IsBackground = true;
            thValue1.Start();
            thValue.Start();
        }

        private void ThreadProc()
        {
            int SleepTime = 1000;
            
            int i = 2;
            int j = 2;
            double value1 = 45.12;
            double oldvalue1 = 45.12;

            int k = 2;
            int l = 4;
            double value2 = 45.12;
            double oldvalue2 = 45.12;

            // Initial random data
            for (int p = 0; p < 5; p++)
            {
                // Seeds rows and columns 0-4 with NextDouble values in [0,1), shown as N2, e.g.
                // "0.37". Every call passes false, and one DynUpdateAllClients follows the batch.
                for (int q = 0; q < 5; q++)
                {
                    value1 = randomNo.NextDouble();
                    GridControlCometAjax1.DynModifyTableItem(p, q, value1.ToString("N2"), false);
                    GridControlCometAjax1.DynModifyTableItemColor(p, q, System.Drawing.Color.Black, false);
                }
            }
            
            GridControlCometAjax1.DynUpdateAllClients(); // send an update
            
            while (true)
            {
                Thread.Sleep(SleepTime);

                // On the first pass value1 is the last seed value, e.g. 0.37. That is below
                // oldvalue1 (45.12), so the cell turns Red.
                GridControlCometAjax1.DynModifyTableItem(i, j, value1.ToString("N2"), false);
                // The comparison is strict, so an unchanged value also shows Red.
                if (oldvalue1 < value1)
                    GridControlCometAjax1.DynModifyTableItemColor(i, j, System.Drawing.Color.DarkGreen, false);
                else
                    GridControlCometAjax1.DynModifyTableItemColor(i, j, System.Drawing.Color.Red, false);

                GridControlCometAjax1.DynModifyTableItem(k, l, value2.ToString("N2"), false);
                if (oldvalue2 < value2)
                    GridControlCometAjax1.DynModifyTableItemColor(k, l, System.Drawing.Color.DarkGreen, false);
                else
                    GridControlCometAjax1.DynModifyTableItemColor(k, l, System.Drawing.Color.Red, false);

                GridControlCometAjax1.DynUpdateAllClients();
                // Next(1800) yields 0-1799 ms; a 0 means the next pass runs with no pause.
                SleepTime = randomNo.Next(1800);
                
                // Next(5) yields 0-4, so updates stay inside the seeded 5x5 area.
                i = randomNo.Next(5);
                j = randomNo.Next(5);
                // The old values are saved before the new ones are drawn, so the next color
                // compares against the value just displayed.
                oldvalue2 = value2;
                oldvalue1 = value1;
                // Values after seeding are scaled to [0,100), unlike the [0,1) seed values.
                value1 = randomNo.NextDouble() * 100.0;

                k = randomNo.Next(5);
                l = randomNo.Next(5);
                value2 = randomNo.NextDouble() * 100.0;                
            }
        }

        /// <summary>
        /// Same pattern as ThreadProc, but for GridControlCometAjax2, with three cells per pass and
        /// pauses of 0-1499 ms.
        /// </summary>
        private void ThreadProc1()
        {
            int SleepTime = 1000;

            int i = 2;
            int j = 2;
            double value1 = 45.12;
            double oldvalue1 = 45.12;

            int k = 2;
            int l = 4;
            double value2 = 45.12;
            double oldvalue2 = 45.12;

            int m = 2;
            int n = 4;
            double value3 = 45.12;

            // Initial random data
            for (int r = 0; r < 5; r++)
            {
                for (int s = 0; s < 5; s++)
                {
                    value1 = randomNo.NextDouble();
                    GridControlCometAjax2.DynModifyTableItem(r, s, value1.ToString("N2"), false);
                    GridControlCometAjax2.DynModifyTableItemColor(r, s, System.Drawing.Color.Black, false);
                }
            }
            
            GridControlCometAjax2.DynUpdateAllClients(); // send an update
            
            while (true)
            {
                Thread.Sleep(SleepTime);

                GridControlCometAjax2.DynModifyTableItem(i, j, value1.ToString("N2"), false);
                if (oldvalue1 < value1)
                    GridControlCometAjax2.DynModifyTableItemColor(i, j, System.Drawing.Color.DarkGreen, false);
                else
                    GridControlCometAjax2.DynModifyTableItemColor(i, j, System.Drawing.Color.Red, false);

                GridControlCometAjax2.DynModifyTableItem(k, l, value2.ToString("N2"), false);
                if (oldvalue2 < value2)
                    GridControlCometAjax2.DynModifyTableItemColor(k, l, System.Drawing.Color.DarkGreen, false);
                else
                    GridControlCometAjax2.DynModifyTableItemColor(k, l, System.Drawing.Color.Red, false);

                // The third cell (m,n) shows value2 and uses the same green/red test as (k,l).
                GridControlCometAjax2.DynModifyTableItem(m, n, value2.ToString("N2"), false);
                if (oldvalue2 < value2)
                    GridControlCometAjax2.DynModifyTableItemColor(m, n, System.Drawing.Color.DarkGreen, false);
                else
                    GridControlCometAjax2.DynModifyTableItemColor(m, n, System.Drawing.Color.Red, false);

                GridControlCometAjax2.DynUpdateAllClients();

                SleepTime = randomNo.Next(1500);
                
                i = randomNo.Next(5);
                j = randomNo.Next(5);
                oldvalue2 = value2;
                oldvalue1 = value1;
                value1 = randomNo.NextDouble() * 100.0;

                k = randomNo.Next(5);
                l = randomNo.Next(5);
                value2 = randomNo.NextDouble() * 100.0;

                m = randomNo.Next(5);
                n = randomNo.Next(5);
                value3 = randomNo.NextDouble() * 100.0;
            }
        }
    }
}
