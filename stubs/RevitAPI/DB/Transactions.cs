// Stand-in for Autodesk Revit's API: transactions and transaction groups. Starting one snapshots the model;
// rolling back restores the snapshot. Committing a transaction runs the updaters whose triggers match the
// elements added, changed or deleted in it.
using System;

namespace Autodesk.Revit.DB
{
    public class Transaction : IDisposable
    {
        readonly Document doc;
        string name;
        string snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name)
        {
            doc = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name ?? "";
        }

        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start() => Start(name);

        public TransactionStatus Start(string transactionName)
        {
            if (status == TransactionStatus.Started) throw new InvalidOperationException("The transaction has already been started.");
            if (doc.OpenTransaction != null) throw new InvalidOperationException("Starting a new transaction is not permitted: another transaction is open in the document.");
            name = transactionName ?? name;
            snapshot = doc.TakeSnapshot();
            doc.PendingChanges = new Document.Changes();
            doc.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        /// <summary>
        /// Once started, a commit always reports Committed. No failure processing or regeneration
        /// runs, so it never ends as RolledBack or Failed as a Revit commit can.
        /// </summary>
        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            Document.Changes changes = doc.PendingChanges;
            UpdaterRegistry.RunUpdaters(doc, changes);
            doc.OpenTransaction = null;
            doc.PendingChanges = new Document.Changes();
            if (changes.Added.Count + changes.Modified.Count + changes.Deleted.Count > 0) doc.IsModified = true;
            snapshot = null;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            doc.RestoreSnapshot(snapshot);
            doc.OpenTransaction = null;
            doc.PendingChanges = new Document.Changes();
            snapshot = null;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>Groups transactions; rolling the group back undoes every transaction committed in it.</summary>
    public class TransactionGroup : IDisposable
    {
        readonly Document doc;
        string name;
        string snapshot;
        TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document) : this(document, "") { }
        public TransactionGroup(Document document, string name)
        {
            doc = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name ?? "";
        }

        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start() => Start(name);

        public TransactionStatus Start(string transactionName)
        {
            if (status == TransactionStatus.Started) throw new InvalidOperationException("The transaction group has already been started.");
            if (doc.OpenTransaction != null) throw new InvalidOperationException("A transaction group cannot be started while a transaction is open.");
            name = transactionName ?? name;
            snapshot = doc.TakeSnapshot();
            doc.Groups.Add(this);
            return status = TransactionStatus.Started;
        }

        TransactionStatus End(TransactionStatus result)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction group has not been started.");
            if (doc.OpenTransaction != null) throw new InvalidOperationException("The transaction group cannot end while a transaction is open.");
            if (doc.Groups.Count == 0 || doc.Groups[doc.Groups.Count - 1] != this) throw new InvalidOperationException("An inner transaction group is still open.");
            if (result == TransactionStatus.RolledBack) doc.RestoreSnapshot(snapshot);
            doc.Groups.RemoveAt(doc.Groups.Count - 1);
            snapshot = null;
            return status = result;
        }

        /// <summary>
        /// This does the same as Commit, since no undo history is kept. In Revit, Assimilate merges
        /// the group's transactions into one undo step.
        /// </summary>
        public TransactionStatus Assimilate() => End(TransactionStatus.Committed);
        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }
}
