/*
 * Builds, without running, a SubSonic command for the P_Branch_GetMaxBranchDeptCode stored
 * procedure, with Depth and ParentID bound as Int32 parameters.
 */
namespace Solution.DataAccess.DataModel
{

    ///<summary>
    /// A class wrapper for our stored procedures
    ///</summary>
	public class SPs {
		
		public static SubSonic.Schema.StoredProcedure P_Branch_GetMaxBranchDeptCode(int Depth, int ParentID)
		{
			SubSonic.Schema.StoredProcedure sp = new SubSonic.Schema.StoredProcedure("P_Branch_GetMaxBranchDeptCode");
			sp.Command.AddParameter("Depth",Depth,System.Data.DbType.Int32);
			sp.Command.AddParameter("ParentID",ParentID,System.Data.DbType.Int32);
			
			// Returned unexecuted, so the caller chooses how to run it.
			return sp;
		
		}
	}
}
