namespace Queue.Engine.API
{
    using System.Collections.Generic;

    /// <summary>
    /// Paging and order of a search. OrderBy is "column [asc|desc], ...".
    /// </summary>
    public class SearchInfo
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>
    /// One page of a search, and how many match in all.
    /// </summary>
    public class SearchModel<T>
    {
        public List<T> Objs { get; set; } = new List<T>();
        public long Total { get; set; }
    }

    /// <summary>
    /// Search arguments. A list argument is "id,id"; a null or empty one does not filter.
    /// </summary>
    public abstract class SearchArgs
    {
        public SearchInfo Info { get; } = new SearchInfo();
    }

    public class Search_queuerecord : SearchArgs
    {
        public string TypeID { get; set; }
        public string Queue { get; set; }
        public int? IsCallFrom { get; set; }
        public int? IsCallTo { get; set; }
    }

    public class Search_queueuser : SearchArgs
    {
        public string UserID { get; set; }
    }

    public class Search_queuewin2user : SearchArgs
    {
        public string WinID { get; set; }
    }

    public class Search_queuewin2servertype : SearchArgs
    {
        public string TypeID { get; set; }
    }
}
