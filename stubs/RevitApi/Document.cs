// Stand-in for Autodesk Revit's API (RevitAPI.dll): a model held in memory, with only the
// members PointCloudGeoref calls. Changes to the site and project location need a started
// Transaction, as in Revit, and a roll-back undoes them.
namespace Autodesk.Revit.DB;

public class Document
{
    private readonly List<Element> elements = new();

    /// <summary>Stand-in only: Revit opens documents itself; a host makes one for a saved model's path.</summary>
    public Document(string pathName)
    {
        PathName = pathName;
        SiteLocation = new SiteLocation(this);
        ActiveProjectLocation = new ProjectLocation(this);
    }

    public string PathName { get; }
    public SiteLocation SiteLocation { get; }
    public ProjectLocation ActiveProjectLocation { get; }

    internal IReadOnlyList<Element> Elements => elements;

    /// <summary>Undo steps of the started transaction; null when none is started.</summary>
    internal Stack<Action> OpenTransaction { get; set; }

    public Element GetElement(ElementId id) => elements.FirstOrDefault(element => element.Id.Value == id.Value);
    public Element GetElement(Reference reference) => GetElement(reference.ElementId);

    internal T Add<T>(T element) where T : Element
    {
        element.Id = new ElementId(elements.Count + 1);
        elements.Add(element);
        return element;
    }

    internal void Modify(Action undo)
        => (OpenTransaction ?? throw new InvalidOperationException("Attempt to modify the model outside of a transaction.")).Push(undo);
}

public class ElementId
{
    public ElementId(long id) => Value = id;
    public long Value { get; }
}

public class Element
{
    internal Element()
    {
    }

    public ElementId Id { get; internal set; }
}

public class ElementSet
{
}

public class Reference
{
    internal Reference(Element element) => ElementId = element.Id;
    public ElementId ElementId { get; }
}

public enum TransactionStatus
{
    Uninitialized = 0,
    Started = 1,
    RolledBack = 2,
    Committed = 3
}

public class Transaction : IDisposable
{
    private readonly Document document;
    private readonly Stack<Action> undo = new();
    private TransactionStatus status = TransactionStatus.Uninitialized;

    public Transaction(Document document, string name) => this.document = document;

    public TransactionStatus Start()
    {
        if (document.OpenTransaction is not null)
        {
            throw new InvalidOperationException("Another transaction is already started on this document.");
        }

        document.OpenTransaction = undo;
        return status = TransactionStatus.Started;
    }

    public TransactionStatus Commit() => End(TransactionStatus.Committed);

    public TransactionStatus RollBack()
    {
        TransactionStatus ended = End(TransactionStatus.RolledBack);
        while (undo.Count > 0)
        {
            undo.Pop()();
        }
        return ended;
    }

    public TransactionStatus GetStatus() => status;

    public void Dispose()
    {
        if (status == TransactionStatus.Started)
        {
            RollBack();
        }
    }

    private TransactionStatus End(TransactionStatus next)
    {
        if (status != TransactionStatus.Started)
        {
            throw new InvalidOperationException("The transaction has not been started.");
        }

        document.OpenTransaction = null;
        return status = next;
    }
}
