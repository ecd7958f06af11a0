namespace SubSonic
{
    using System;
    using System.Data;
    
    /// <summary>
    /// 数据库事务范围的类
    /// </summary>
    public class TransactionScope : IDisposable
    {
        private DataProvider _Provider;
        private bool _IsRollback;

        /// <summary>
        /// 初始化 TransactionScope 类的新实例
        /// </summary>
        public TransactionScope()
        {
            // A null name selects the default provider.
            _Provider = DataService.GetInstance(null);
            _Provider.BeginShareTransaction();
        }

        /// <summary>
        /// 指定隔离级别初始化 TransactionScope 类的新实例
        /// </summary>
        /// <param name="level">隔离级别</param>
        public TransactionScope(IsolationLevel level)
        {
            _Provider = DataService.GetInstance(null);
            _Provider.BeginShareTransaction(level);
        }

        /// <summary>
        /// 指定数据提供程序初始化 TransactionScope 类的新实例
        /// </summary>
        /// <param name="ProviderName">数据提供程序的名称</param>
        public TransactionScope(string ProviderName)
        {
            _Provider = DataService.GetInstance(ProviderName);
            _Provider.BeginShareTransaction();
        }

        /// <summary>
        /// 指定数据提供程序和隔离级别初始化 TransactionScope 类的新实例
        /// </summary>
        /// <param name="ProviderName">数据提供程序的名称</param>
        /// <param name="level">隔离级别</param>
        public TransactionScope(string ProviderName, IsolationLevel level)
        {
            _Provider = DataService.GetInstance(ProviderName);
            _Provider.BeginShareTransaction(level);
        }

        /// <summary>
        /// 提交事务，事务完成时清理事务范围
        /// </summary>
        public void VoteCommit()
        {
            // VoteCommit changes no state; it only refuses once a rollback has been voted, so the
            // commit itself still happens in Dispose.
            if (_IsRollback)
            {
                throw new ApplicationException("当前事务已回滚，不能再进行提交操作！");
            }
        }

        /// <summary>
        /// 标记事务状态，事务完成时清理事务范围
        /// </summary>
        public void VoteRollback()
        {
            // The mark cannot be cleared, so one rollback vote decides the outcome for the whole
            // scope.
            _IsRollback = true;
        }

        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务
        /// </summary>
        public void Dispose()
        {
            // Ends the shared transaction, passing the rollback mark so it rolls back if
            // VoteRollback was called and commits otherwise. Because this runs on every Dispose, a
            // using block commits by default unless a rollback was voted.
            _Provider.ProcessTransaction(_IsRollback);
        }
    }
}
