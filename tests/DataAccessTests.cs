/*
 * Exercises the data layer through the NDContext repositories and the entities. It covers a full
 * insert, read, update and delete cycle; paging, counts and aggregates under a where clause; a
 * unit of work that keeps its rows only when completed; and a distributed unit of work whose
 * TransactionScope commits or aborts. The last test subclasses UnitOfWorkDistributed so that it
 * opens each scope itself and keeps a reference to it. It can then watch how each transaction ends
 * and dispose any scope left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Xunit;

namespace QUADARIO.Security.Tests
{
    public class DataAccessTests : DatabaseTest
    {
        [Fact]
        public void AnEntityIsInsertedReadUpdatedAndDeletedThroughItsRepository()
        {
            var chucVu = new ChucVu { Ten = "Trưởng phòng", ThuocDonViId = 4 };
            // The repository Insert returns the new id and also sets it on the object passed in.
            var id = NDContext.ChucVus.Insert(chucVu);

            Assert.Equal(id, chucVu.Id);
            Assert.Equal("Trưởng phòng", NDContext.ChucVus.Single(id).Ten);
            Assert.Equal(id, NDContext.ChucVus.Single("Ten = @0 AND ThuocDonViId = @1", "Trưởng phòng", 4).Id);

            chucVu.Ten = "Phó phòng";
            NDContext.ChucVus.Update(chucVu);
            Assert.Equal("Phó phòng", NDContext.ChucVus.Single(id).Ten);

            NDContext.ChucVus.Delete(chucVu);
            // After the delete, Single returns null rather than throwing.
            Assert.Null(NDContext.ChucVus.Single(id));
        }

        [Fact]
        public void PagesCountsAndAggregatesFollowTheWhereClause()
        {
            // Inserted out of order, so the Id order differs from the DonViId order. AppId is
            // DonViId % 2, which gives 1, 1, 0, 0, 1 for 5, 1, 4, 2, 3.
            foreach (var thuTu in new[] { 5, 1, 4, 2, 3 })
                new DonViPhanMem { DonViId = thuTu, AppId = thuTu % 2 }.Insert();
            var repository = NDContext.DonViPhanMems;

            // The AppId 1 rows ordered DonViId DESC are 5, 3, 1. Page 1 of size 2 skips 5 and 3
            // and leaves only 1. The trailing 1 is the where value @0.
            var page = repository.Paged(out int total, "AppId = @0", "DonViId DESC", 1, 2, 1).ToList();

            Assert.Equal(3, total);
            Assert.Equal(new int?[] { 1 }, page.Select(d => d.DonViId));
            // With no where clause, top 2 takes the two highest, 5 and 4.
            Assert.Equal(new int?[] { 5, 4 }, repository.All(orderBy: "DonViId DESC", top: 2).Select(d => d.DonViId));
            Assert.Equal(2, repository.Count("AppId = @0", 0));
            Assert.Equal(5, System.Convert.ToInt32(repository.Max("DonViId")));
            Assert.Equal(1, System.Convert.ToInt32(repository.Min("DonViId")));
            // The AppId 1 rows: 5 + 1 + 3 = 9.
            Assert.Equal(9, System.Convert.ToInt32(repository.Sum("DonViId", "AppId = @0", 1)));
            repository.Execute("DELETE FROM DonViPhanMem WHERE AppId = @0", 0);
            // Deleting AppId 0 removes 4 and 2; the rest read back in Id order, which is insertion
            // order. Rows from NDContext.Query are dynamic, hence the cast.
            Assert.Equal(new[] { 5, 1, 3 }, NDContext.Query("SELECT DonViId FROM DonViPhanMem ORDER BY Id").Select(r => (int)r.DonViId));
        }

        [Fact]
        public void AUnitOfWorkKeepsItsRowsOnlyWhenCompleted()
        {
            using (var unitOfWork = new NDUnitOfWork())
            {
                unitOfWork.Insert(new NhomQuyen { Ten = "Giữ lại" });
                unitOfWork.Complete();
            }
            using (var unitOfWork = new NDUnitOfWork())
            {
                // Disposed without Complete, so this row must not survive.
                unitOfWork.Insert(new NhomQuyen { Ten = "Bỏ đi" });
            }

            Assert.Equal(new[] { "Giữ lại" }, NDContext.NhomQuyens.All().Select(n => n.Ten));
        }

        /// <summary>
        /// Sets the inherited scope itself and records every scope in DaMo, so the test can dispose
        /// them even after a failure.
        /// </summary>
        private class TrongPhamVi : UnitOfWorkDistributed
        {
            public static readonly List<TransactionScope> DaMo = new List<TransactionScope>();

            public TrongPhamVi()
            {
                scope = new TransactionScope();
                DaMo.Add(scope);
            }
        }

        [Fact]
        public void ADistributedUnitOfWorkCommitsOnlyWhenCompletedAndEndsItsScope()
        {
            var ketQua = new List<TransactionStatus>();
            // Records the final status of each transaction as it ends.
            TransactionCompletedEventHandler ghiLai = (s, e) => ketQua.Add(e.Transaction.TransactionInformation.Status);
            try
            {
                using (var unitOfWork = new TrongPhamVi())
                {
                    // The ambient transaction is the one the new scope just opened; the handler
                    // fires when that transaction ends.
                    Transaction.Current.TransactionCompleted += ghiLai;
                    // Complete and then the dispose at the end of the using commit the
                    // transaction, the first status expected.
                    unitOfWork.Complete();
                }
                try
                {
                    using (new TrongPhamVi())
                    {
                        Transaction.Current.TransactionCompleted += ghiLai;
                        // Throws before any Complete, so the dispose ends this transaction as
                        // Aborted.
                        throw new InvalidOperationException();
                    }
                }
                catch (InvalidOperationException)
                {
                }
                // No ambient transaction is left, so each dispose ended its own scope.
                Assert.Null(Transaction.Current);
            }
            finally
            {
                // A scope left open on this thread would hang the tests that run on it after this one.
                TrongPhamVi.DaMo.Reverse();
                // Disposed newest first, since nested TransactionScopes must end in reverse order
                // of creation; disposing a scope that has already ended does nothing.
                TrongPhamVi.DaMo.ForEach(s => s.Dispose());
            }

            Assert.Equal(new[] { TransactionStatus.Committed, TransactionStatus.Aborted }, ketQua.ToArray());
        }
    }
}
