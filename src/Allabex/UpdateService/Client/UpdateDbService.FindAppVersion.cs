using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using App.Core;

namespace Allabex.UpdateService.Client
{
    public partial class UpdateDbService
    {
        /// <summary>
        /// Находит запись версии приложения в [dbo].[appupdate_APP]. Версии сравниваются как
        /// System.Version, поэтому "1.0" и "1.0.0" различаются.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        /// <param name="appVersionId">ID найденной записи, иначе 0.</param>
        /// <returns>true, если версия найдена.</returns>
        private bool FindAppVersion(string appName, Version version, out int appVersionId)
        {
            using (DbConnection dbConnection = GetConnection())
            using (DbCommand command = GetCommand("SELECT ID, VERSION FROM [dbo].[appupdate_APP] WHERE NAME=@name", dbConnection))
            {
                command.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)appName ?? DBNull.Value });
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(1) && reader.GetString(1).ParseVersion().Equals(version))
                        {
                            appVersionId = reader.GetInt32(0);
                            return true;
                        }
                    }
                }
            }
            appVersionId = 0;
            return false;
        }
    }
}
