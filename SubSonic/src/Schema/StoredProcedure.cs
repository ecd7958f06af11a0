using System.Data;

namespace SubSonic.Schema
{
    /// <summary>
    /// A call of a stored procedure on the default provider; the caller adds the parameters to
    /// its Command, then executes it.
    /// </summary>
    public class StoredProcedure
    {
        private DataProvider _provider;
        private QueryCommand _command;

        /// <summary>
        /// Initializes a call of the named stored procedure on the default provider.
        /// </summary>
        /// <param name="spName">The stored procedure's name.</param>
        public StoredProcedure(string spName)
        {
            _provider = DataService.GetInstance(null);
            _command = new QueryCommand(spName, CommandType.StoredProcedure);
        }

        /// <summary>
        /// The stored procedure command.
        /// </summary>
        public QueryCommand Command
        {
            get
            {
                return _command;
            }
        }

        /// <summary>
        /// Runs the stored procedure, in the shared transaction when one is open.
        /// </summary>
        /// <returns>The first column of the first row of its result.</returns>
        public object ExecuteScalar()
        {
            return _provider.ExecuteScalar(_command);
        }
    }
}
