using System;
using System.Data;
using Solution.DataAccess.DataModel;
using SubSonic;
using SubSonic.Schema;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 3 and 4: stored procedure calls and the shared transaction.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Job 3: the procedure returns the highest DeptCode at that depth under that parent.
        /// </summary>
        [Fact]
        public void GetMaxBranchDeptCodeReturnsTheHighestCode()
        {
            Db.Execute("DELETE FROM Branch WHERE ParentId IN (9001, 9002)");
            Db.Execute("INSERT INTO Branch (ParentId, Depth, DeptCode) VALUES (@p0, 2, 'A01'), (@p0, 2, 'A03'), (@p0, 3, 'A09'), (@p1, 2, 'A08')", 9001, 9002);

            Assert.Equal("A03", SPs.P_Branch_GetMaxBranchDeptCode(2, 9001).ExecuteScalar());
            Assert.Equal(DBNull.Value, SPs.P_Branch_GetMaxBranchDeptCode(4, 9001).ExecuteScalar());
        }

        /// <summary>
        /// Job 4: a scope commits at Dispose, rolls back after VoteRollback, and then refuses VoteCommit.
        /// </summary>
        [Fact]
        public void ScopeCommitsAtDisposeAndRollsBackAfterVoteRollback()
        {
            Db.Execute("DELETE FROM Branch WHERE ParentId = 9003");
            Db.Execute("CREATE OR REPLACE PROCEDURE P_Test_AddBranch(IN pParentId INT, IN pDeptCode VARCHAR(50)) INSERT INTO Branch (ParentId, Depth, DeptCode) VALUES (pParentId, 1, pDeptCode)");

            using (TransactionScope ts = new TransactionScope())
            {
                AddBranch("C01");
            }
            using (TransactionScope ts = new TransactionScope("Backend", IsolationLevel.ReadCommitted))
            {
                AddBranch("C02");
                ts.VoteRollback();
                Assert.Throws<ApplicationException>(() => ts.VoteCommit());
            }

            Assert.Equal("C01", SPs.P_Branch_GetMaxBranchDeptCode(1, 9003).ExecuteScalar());
        }

        private static void AddBranch(string deptCode)
        {
            StoredProcedure sp = new StoredProcedure("P_Test_AddBranch");
            sp.Command.AddParameter("pParentId", 9003, DbType.Int32);
            sp.Command.AddParameter("pDeptCode", deptCode, DbType.String);
            sp.ExecuteScalar();
        }
    }
}
