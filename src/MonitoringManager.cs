/*
 * Shows the latest state of each caller address as one row in a registered DataGridView that is
 * bound to a list of MonitoringModel. Register must run first to store the grid, and until it
 * does, Update does nothing. Each Update builds a model with localized status text and a colour
 * for its status code. Then, on the grid's UI thread, it either rewrites the rows that have the
 * same CallAddress or appends the model and rebinds the list sorted by CallAddress. The colour is
 * kept both in the cells and in the bound model, so it survives a rebind.
 */
using Queue.Helper;
using RendaDex.Media.Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelreBex
{
    /// <summary>
    /// 呼叫器状态监控管理器
    /// </summary>
    public class MonitoringManager
    {
        static DataGridView grid = null;
        /// <summary>
        /// 注册监控表格
        /// </summary>
        /// <param name="_grid"></param>
        public static void Register(DataGridView _grid)
        {
            grid = _grid;
            // Columns are not generated from the model, so the grid must already have columns
            // named CallAddress, Status, WinNumber, Ticket, Message and RefreshTime for Update's
            // lookups by name.
            grid.AutoGenerateColumns = false;
            // Binding makes new rows: each takes the colour kept in its model.
            grid.DataBindingComplete += (sender, e) =>
            {
                // Every bound row is taken to wrap a MonitoringModel, and the cast throws for any
                // other bound item.
                foreach (DataGridViewRow row in grid.Rows)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cell.Style.ForeColor = ((MonitoringModel)row.DataBoundItem).ForeColor;
                    }
                }
            };
        }
        static object obj = new object();
        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="status"></param>
        public static void Update(string callAddress, string status, string winNumber, string ticket, string msg = "")
        {
            if (grid != null)
            {
                // BeginInvoke queues the work on the grid's UI thread and returns at once, so the
                // list and row edits run on that thread in the order they were queued, not on the
                // caller's thread.
                grid.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        MonitoringModel mo = new MonitoringModel();
                        mo.CallAddress = callAddress;
                        mo.Status = GetStatusText(status);
                        mo.WinNumber = winNumber;
                        mo.Ticket = ticket;
                        mo.Message = msg;
                        mo.RefreshTime = DateTime.Now.ToString();

                        //设置颜色
                        Color c = Color.Black;
                        // Status codes with no case here, such as T, P, F, B and Q, stay black,
                        // while N and L both show green.
                        switch (status)
                        {
                            case "N":
                                {
                                    //空闲未登录
                                    c = Color.Green;
                                    break;

                                }
                            case "S":
                                {
                                    //服务中
                                    c = Color.Blue;
                                    break;

                                }
                            case "E":
                                {
                                    //呼叫超时
                                    c = Color.Red;
                                    break;
                                }
                            case "L":
                                {
                                    c = Color.Green;
                                    break;
                                }

                        }
                        mo.ForeColor = c;

                        // A data source that is missing or of another type is replaced by a new
                        // list that holds only this model.
                        List<MonitoringModel> arr = grid.DataSource as List<MonitoringModel>;
                        if (grid.DataSource == null || arr == null)
                        {
                            List<MonitoringModel> arr1 = new List<MonitoringModel>();
                            arr1.Add(mo);
                            grid.DataSource = null;
                            grid.DataSource = arr1;
                            return;
                        }                        

                        //浏览表格的行，更新数据
                        bool isFind = false;
                        // Rows are matched by CallAddress. When a row matches, its cells are
                        // written, which writes the bound model object too; its colour is kept
                        // in the model as well.
                        for (int i = 0; i < grid.RowCount; i++)
                        {
                            // Rows with no address are skipped, and a failure in one row is logged
                            // while the scan goes on, so one bad row does not stop the update.
                            try
                            {

                                if (grid["CallAddress", i].Value == null)
                                {
                                    continue;
                                }
                                // The scan does not stop at the first match, so every row with
                                // this address gets the new values and colour.
                                if (grid["CallAddress", i].Value.ToString() == mo.CallAddress.ToString())
                                {
                                    isFind = true;
                                    grid["Status", i].Value = mo.Status;
                                    grid["RefreshTime", i].Value = DateTime.Now.ToString();
                                    grid["Ticket", i].Value = mo.Ticket;
                                    grid["Message", i].Value = mo.Message;
                                    grid["WinNumber", i].Value = mo.WinNumber.ToString();
                                    ((MonitoringModel)grid.Rows[i].DataBoundItem).ForeColor = c;
                                    for (int j = 0; j < grid.ColumnCount; j++)
                                    {
                                        grid[j, i].Style.ForeColor = c;
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                NTrace.LogAppError(App.AppName, ex);
                            }
                        }
                        if (!isFind)
                        {
                            // An unseen address is appended, and the grid is rebound to a new list
                            // sorted by CallAddress with the default string comparer. That sorted
                            // copy is the list the next Update finds and appends to.
                            arr.Add(mo);
                            // Clearing DataSource before assigning the new list makes the grid
                            // rebind and raise DataBindingComplete, which repaints every row from
                            // its model's colour.
                            grid.DataSource = null;
                            grid.DataSource = arr.OrderBy(o => o.CallAddress).ToList();
                        }
                    }
                    catch(Exception ex)
                    {
                        NTrace.LogAppError(App.AppName, ex);
                    }
                }));
            }
        }
        /// <summary>
        /// Maps a one-letter status code to localized text by its key. An unknown or null code
        /// gives an empty string, and Update chooses the code's colour separately.
        /// </summary>
        static string GetStatusText(string status)
        {
            switch (status)
            {
                case "T":
                    {
                        return LocalizationManager.Get("call");                        
                    }
                case "P":
                    {
                        return LocalizationManager.Get("Specialcallorrecall");                        
                    }
                case "F":
                    {
                        return LocalizationManager.Get("wait");                        
                    }
                case "E":
                    {
                        return LocalizationManager.Get("timeout");                        
                    }
                case "N":
                    {
                        return LocalizationManager.Get("idlenotlogin");                        
                    }
                case "S":
                    {
                        return LocalizationManager.Get("Processing");                        
                    }
                case "L":
                    {
                        return LocalizationManager.Get("idlelogin");                        
                    }
                case "B":
                    {
                        return LocalizationManager.Get("Transfer");                        
                    }
                case "Q":
                    {
                        return LocalizationManager.Get("login");
                    }
                default:
                    return "";
            }
        }
    }
    /// <summary>
    /// 监控模型
    /// </summary>
    public class MonitoringModel
    {
        /// <summary>
        /// 呼叫器地址
        /// </summary>
        public string CallAddress
        {
            get;
            set;
        }
        /// <summary>
        /// 当前状态
        /// </summary>
        public string Status
        {
            get;
            set;
        }
        /// <summary>
        /// 窗口号
        /// </summary>
        public string WinNumber
        {
            get;
            set;
        } 
        /// <summary>
        /// 正在服务票号
        /// </summary>
        public string Ticket
        {
            get;
            set;
        }
        /// <summary>
        /// 信息
        /// </summary>
        public string Message
        {
            get;
            set;
        }
        /// <summary>
        /// 最后触发更新时间
        /// </summary>
        public string RefreshTime
        {
            get;
            set;
        }
        /// <summary>
        /// 状态颜色
        /// </summary>
        public Color ForeColor
        {
            // Set by Update from the status code, and read by the DataBindingComplete handler to
            // colour every cell of the row.
            get;
            set;
        }
    }
}
