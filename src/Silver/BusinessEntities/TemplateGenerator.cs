using System.Text.RegularExpressions;
using System.Xml;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Fills a template document (XmlExport, HtmlGenerator) from entities. A placeholder
    /// {PropertyName} in text or an attribute takes the ValueToString of that property of the
    /// current row, else of the rows around it ({SilverSession.Name}: the session security
    /// property); a placeholder no row knows is left as it is. A SilverRepeater element is
    /// replaced by one copy of its content per row of its data source, asked for through
    /// OnGetDataSource. The whole document is the row of the initial data source
    /// (InitialDataSourceName/Type), the first repeater on SilverRepeaterStack.
    /// </summary>
    public abstract class TemplateGenerator<TNode> where TNode : class
    {
        private static readonly Regex Placeholder = new Regex(@"\{([A-Za-z_][\w.]*)\}");
        private readonly Stack<IBusinessEntity> rows = new Stack<IBusinessEntity>();

        public event SilverRepeaterEventHandler OnGetDataSource;

        public string InitialDataSourceName { get; set; }

        public string InitialDataSourceType { get; set; }

        public BusinessEntityProperties SessionSecurityProperties { get; set; }

        public XmlDocument SettingsDocument { get; set; }

        /// <summary>
        /// The repeaters being filled, innermost on top.
        /// </summary>
        public Stack<SilverRepeater> SilverRepeaterStack { get; } = new Stack<SilverRepeater>();

        public Errors Errors { get; } = new Errors();

        protected void FillDocument(TNode root)
        {
            SilverRepeaterStack.Clear();
            rows.Clear();
            if (!string.IsNullOrEmpty(InitialDataSourceName))
            {
                SilverRepeater initial = new SilverRepeater(InitialDataSourceName, InitialDataSourceType);
                List<IBusinessEntity> initialRows = GetDataSource(initial);
                SilverRepeaterStack.Push(initial);
                if (initialRows.Count > 0) rows.Push(initialRows[0]);
            }
            Fill(root);
        }

        protected abstract IEnumerable<TNode> Children(TNode node);

        protected abstract bool IsRepeater(TNode node);

        protected abstract string Attribute(TNode node, string name);

        /// <summary>
        /// Inserts a deep copy of node before reference and returns it.
        /// </summary>
        protected abstract TNode CopyBefore(TNode node, TNode reference);

        protected abstract void Remove(TNode node);

        /// <summary>
        /// Fills the placeholders of the node's own text or attributes (not its children's).
        /// </summary>
        protected abstract void FillValues(TNode node);

        /// <summary>
        /// The text with each placeholder a row knows replaced by its value, through encode.
        /// </summary>
        protected string Replace(string text, Func<string, string> encode)
        {
            if (text == null || text.IndexOf('{') < 0) return text;
            return Placeholder.Replace(text, m =>
            {
                string value = Resolve(m.Groups[1].Value);
                return value == null ? m.Value : encode(value);
            });
        }

        private string Resolve(string name)
        {
            BusinessEntityProperty property = null;
            if (name.StartsWith("SilverSession.") && SessionSecurityProperties != null)
            {
                property = SessionSecurityProperties.Find(p => p.Name == name.Substring("SilverSession.".Length));
            }
            property = property ?? rows.Select(r => r.FindBusinessEntityProperty(name)).FirstOrDefault(p => p != null);
            return property?.ValueToString;
        }

        private void Fill(TNode node)
        {
            if (IsRepeater(node))
            {
                Repeat(node);
                return;
            }
            FillValues(node);
            foreach (TNode child in Children(node).ToList())
            {
                Fill(child);
            }
        }

        private void Repeat(TNode repeaterNode)
        {
            SilverRepeater repeater = new SilverRepeater(Attribute(repeaterNode, "dataSourceName"), Attribute(repeaterNode, "dataSourceType"));
            List<IBusinessEntity> repeaterRows = GetDataSource(repeater);
            List<TNode> content = Children(repeaterNode).ToList();
            SilverRepeaterStack.Push(repeater);
            foreach (IBusinessEntity row in repeaterRows)
            {
                rows.Push(row);
                foreach (TNode child in content)
                {
                    Fill(CopyBefore(child, repeaterNode));
                }
                rows.Pop();
            }
            SilverRepeaterStack.Pop();
            Remove(repeaterNode);
        }

        private List<IBusinessEntity> GetDataSource(SilverRepeater repeater)
        {
            OnGetDataSource?.Invoke(this, new SilverRepeaterEventArgs(repeater));
            return repeater.DataSource ?? new List<IBusinessEntity>();
        }
    }
}
