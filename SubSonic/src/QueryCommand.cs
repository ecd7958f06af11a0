using System.Collections.Generic;
using System.Data;

namespace SubSonic
{
    /// <summary>
    /// A command to run on a data provider: its text, its type and its parameters.
    /// </summary>
    public class QueryCommand
    {
        private string _commandSql;
        private CommandType _commandType;
        private List<QueryParameter> _parameters = new List<QueryParameter>();

        /// <summary>
        /// Initializes a command.
        /// </summary>
        /// <param name="commandSql">The SQL text, or the stored procedure's name.</param>
        /// <param name="commandType">How the text is read.</param>
        public QueryCommand(string commandSql, CommandType commandType)
        {
            _commandSql = commandSql;
            _commandType = commandType;
        }

        /// <summary>
        /// The SQL text, or the stored procedure's name.
        /// </summary>
        public string CommandSql
        {
            get
            {
                return _commandSql;
            }
        }

        /// <summary>
        /// How the text is read.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return _commandType;
            }
        }

        /// <summary>
        /// The parameters, in the order they were added.
        /// </summary>
        public List<QueryParameter> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="parameterValue">The parameter's value.</param>
        /// <param name="dataType">The parameter's type.</param>
        public void AddParameter(string parameterName, object parameterValue, DbType dataType)
        {
            _parameters.Add(new QueryParameter(parameterName, parameterValue, dataType));
        }
    }

    /// <summary>
    /// A parameter of a QueryCommand.
    /// </summary>
    public class QueryParameter
    {
        private string _parameterName;
        private object _parameterValue;
        private DbType _dataType;

        /// <summary>
        /// Initializes a parameter.
        /// </summary>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="parameterValue">The parameter's value.</param>
        /// <param name="dataType">The parameter's type.</param>
        public QueryParameter(string parameterName, object parameterValue, DbType dataType)
        {
            _parameterName = parameterName;
            _parameterValue = parameterValue;
            _dataType = dataType;
        }

        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return _parameterName;
            }
        }

        /// <summary>
        /// The parameter's value.
        /// </summary>
        public object ParameterValue
        {
            get
            {
                return _parameterValue;
            }
        }

        /// <summary>
        /// The parameter's type.
        /// </summary>
        public DbType DataType
        {
            get
            {
                return _dataType;
            }
        }
    }
}
