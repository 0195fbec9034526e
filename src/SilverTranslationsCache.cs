/*
 * Caches rows of a Terms table as SilverTranslation objects in the list itself and resolves terms
 * for a language code. GetAllTranslations reloads the whole table. GetTranslation looks in the
 * list first, then queries the database and appends what it finds, and every result passes through
 * BuildTranslation for debug marks. Upsert and delete write straight to the table through fresh
 * connections and leave the list unchanged. All database work takes its connection string from the
 * connection field.
 */
using Silver.Configuration;
using Silver.Core.Configuration;
using Silver.Rules.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Collections.Concurrent;


namespace Silver.BusinessControllers
{
    [Serializable]
    public class SilverTranslationsCache : List<SilverTranslation>, IRuleSilverTranslationsCache
    {

        /// <summary>
        /// Excluded from serialization, so after deserialization it is null. GetAllTranslations
        /// then leaves an empty list, and GetTranslation returns the input term as not found.
        /// </summary>
        [NonSerialized]
        private OleDbConnection translationsDatabaseConnection;

        /// <summary>
        /// Running sum of milliseconds spent on database lookups in GetTranslation; cache hits add
        /// nothing.
        /// </summary>
        private long totalCost = 0;

        private string translationsDatabaseOleDBType = "MSSQLSERVER";

        /// <summary>
        /// Cleared at the start of each GetTranslation call and set to the exception text when the
        /// database lookup throws, so it reflects only the last call.
        /// </summary>
        private string lastError = "";

        public SilverTranslationsCache(string translationsOleDBConnectionString)
        {
            translationsDatabaseConnection = new OleDbConnection(translationsOleDBConnectionString);
        }
        public SilverTranslationsCache(string translationsOleDBConnectionString, string translationsOleDBType)
        {
            translationsDatabaseConnection = new OleDbConnection(translationsOleDBConnectionString);
            translationsDatabaseOleDBType = translationsOleDBType;
        }

        public void GetAllTranslations()
        {
            // The list is emptied before the guards, so a missing connection string still leaves
            // the cache empty.
            Clear();
            if (translationsDatabaseConnection == null) { return; }
            if (translationsDatabaseConnection.ConnectionString.Length == 0) { return; }

            using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))
            {

                OleDbCommand command = new OleDbCommand("SELECT * FROM Terms", translationsDatabaseConnection);
                DataSet ds = new DataSet();
                OleDbDataAdapter da = new OleDbDataAdapter(command);

                da.Fill(ds);

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    SilverTranslation st = new SilverTranslation();
                    // A DBNull Id becomes an empty string rather than null, so UpsertTranslation
                    // treats such an entry as an update.
                    st.Guid = row["Id"].ToString();
                    st.LanguageCode = row["LanguageCode"].ToString();
                    // This is an unboxing cast, so the TermId column must hold a 32-bit integer or
                    // the cast throws.
                    st.TermID = (int)row["TermId"];
                    st.SourceTerm = row["DefaultLabel"].ToString();
                    st.TranslatedTerm = row["CustomLabel"].ToString();
                    this.Add(st);
                }
            }
        }

        internal void UpsertTranslation(SilverTranslation translation)
        {
            // A null Guid marks a term with no known row, such as one appended by GetTranslation,
            // and it is inserted. Any other value, including an empty string, updates the row with
            // that ID.
            if (translation.Guid == null)
            {
                AddTranslation(translation);

            }
            else
            {
                UpdateTranslation(translation);
            }
        }

        private void UpdateTranslation(SilverTranslation translation)
        {
            using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))

            {
                // OleDb binds parameters by position, not by name, so the values below must be
                // added in the order of the question marks, with the ID last.
                string sql = @"UPDATE Terms
                                       SET 
                                           [TermID] = ?
                                          ,[LanguageCode] = ?
                                          ,[DefaultLabel] = ?
                                          ,[CustomLabel] = ?
                                        WHERE ID = ?";
                OleDbCommand command = new OleDbCommand(sql, transConnection);

                command.Parameters.AddWithValue("@1", translation.TermID);
                command.Parameters.AddWithValue("@2", translation.LanguageCode);
                command.Parameters.AddWithValue("@3", translation.SourceTerm);
                command.Parameters.AddWithValue("@4", translation.TranslatedTerm);
                command.Parameters.AddWithValue("@id", translation.Guid);

                transConnection.Open();
                command.ExecuteScalar();
            }
        }

        private void AddTranslation(SilverTranslation translation)
        {
            using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))

            {
                // The ID column is not supplied and the new ID is not read back, so
                // translation.Guid stays null after this call.
                string sql = @"INSERT INTO Terms
                                (TermID
                                 , LanguageCode
                                   , DefaultLabel,
                                   CustomLabel)


                             VALUES
                                 (?,?,?,?)";
                OleDbCommand command = new OleDbCommand(sql, transConnection);

                command.Parameters.AddWithValue("@1", translation.TermID);
                command.Parameters.AddWithValue("@2", translation.LanguageCode);
                command.Parameters.AddWithValue("@3", translation.SourceTerm);
                command.Parameters.AddWithValue("@4", translation.TranslatedTerm);

                transConnection.Open();
                command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Removes the row by ID only; any matching entries already in the list remain.
        /// </summary>
        internal void DeleteTranslation(string guid)
        {
            using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))
            {
                string sql = "Delete from Terms WHERE ID = ?";
                OleDbCommand command = new OleDbCommand(sql, transConnection);
                command.Parameters.AddWithValue("@id", guid);
                transConnection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Resolves a term in three steps: a list lookup, then two database queries, then a
        /// fallback to the input term. For example, with "Save" and "DE", a cached entry with
        /// SourceTerm "save" supplies TermID 12, and the cached entry with TermID 12 and language
        /// "DE" is returned.
        /// </summary>
        public string GetTranslation(string englishTerm, string languageCode, ConfigurationStore store, bool isDebugMode, bool showTerms)
        {
            Stopwatch stopWatch = new Stopwatch();
            string translatedTerm = "";

            lastError = "";

            // Without a connection or connection string nothing is looked up, not even the list;
            // the input term comes back with the not-found mark.
            if (translationsDatabaseConnection == null) { return BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms); }
            if (translationsDatabaseConnection.ConnectionString.Length == 0) { return BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms); }

            if (englishTerm == null) return BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms);
            if (englishTerm.Trim() == "") return BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms);

            // Source text is matched case-insensitively, and a match in any language supplies the
            // TermID. The language code comparison on the second search is case-sensitive.
            var englishTermTranslation = this.Find(x => x.SourceTerm.ToLower() == englishTerm.ToLower());
            var translation = englishTermTranslation == null ? null : this.Find(x => x.TermID == englishTermTranslation.TermID && x.LanguageCode == languageCode);

            if (translation != null)
            {
                // Counts cache hits; entries created further down start at 1.
                translation.Counter++;
                translatedTerm = BuildTranslation(translation.TranslatedTerm, translation.TermID, false, isDebugMode, showTerms);
                return translatedTerm;
            }

            // try database
            try
            {
                stopWatch.Start();
                DataSet dsEnglish = new DataSet();
                using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))
                {
                    // The TermID comes from the row whose DefaultLabel equals the input and whose
                    // language code is fixed to EN, not taken from languageCode.
                    var englishCommandText = "SELECT DefaultLabel, CustomLabel, TermID FROM Terms WHERE LanguageCode = ? AND DefaultLabel = ?";

                    OleDbCommand englishCommand = new OleDbCommand(englishCommandText, transConnection);

                    englishCommand.Parameters.AddWithValue("@langCode", "EN");
                    englishCommand.Parameters.AddWithValue("@defaultLabel", englishTerm);

                    OleDbDataAdapter daEnglish = new OleDbDataAdapter(englishCommand);

                    daEnglish.Fill(dsEnglish);
                }

                // With no English row nothing is cached, so the same term queries the database
                // again on the next call.
                if(dsEnglish.Tables[0].Rows.Count < 1)
                {
                    stopWatch.Stop();
                    translatedTerm = BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms);
                    totalCost += stopWatch.ElapsedMilliseconds;
                    return translatedTerm;
                }

                // When several English rows match, the first row's TermID is used.
                var termID = int.Parse(dsEnglish.Tables[0].Rows[0]["TermID"].ToString());
                DataSet dsTerm = new DataSet();
                using (OleDbConnection transConnection = new OleDbConnection(translationsDatabaseConnection.ConnectionString))
                {
                    var termCommandText = "select DefaultLabel, CustomLabel FROM Terms WHERE LanguageCode = ? AND TermID = ? ";

                    OleDbCommand termCommand = new OleDbCommand(termCommandText, transConnection);

                    termCommand.Parameters.AddWithValue("LanguageCode", languageCode);
                    termCommand.Parameters.AddWithValue("TermID", termID);

                    OleDbDataAdapter daTerm = new OleDbDataAdapter(termCommand);

                    daTerm.Fill(dsTerm);
                }

                stopWatch.Stop();
                // A row in the requested language caches its CustomLabel. Otherwise the English
                // term is cached as that language's translation, so later calls return it from the
                // list without a query and, in debug mode, without the not-found mark.
                if (dsTerm.Tables.Count > 0 && dsTerm.Tables[0].Rows.Count > 0)
                {
                    string customTerm = dsTerm.Tables[0].Rows[0]["CustomLabel"].ToString();
                    var newTranslation = new SilverTranslation
                    {
                        TermID = termID,
                        SourceTerm = englishTerm,
                        LanguageCode = languageCode,
                        TranslatedTerm = customTerm,
                        Cost = stopWatch.ElapsedMilliseconds,
                        Counter = 1
                    };
                    // add to cache
                    this.Add(newTranslation);
                    translatedTerm = BuildTranslation(customTerm, termID, false, isDebugMode, showTerms);
                }
                else
                {
                    translatedTerm = englishTerm;
                    var newTranslation = new SilverTranslation
                    {
                        TermID = termID,
                        SourceTerm = englishTerm,
                        LanguageCode = languageCode,
                        TranslatedTerm = translatedTerm,
                        Cost = stopWatch.ElapsedMilliseconds,
                        Counter = 1
                    };
                    // add to cache
                    this.Add(newTranslation);
                    translatedTerm = BuildTranslation(translatedTerm, termID, false, isDebugMode, showTerms);
                }

            }
            catch (Exception exc)
            {
                // Any database error is kept in LastError and answered with the not-found form of
                // the input term; nothing is cached.
                lastError = exc.ToString();
                translatedTerm = BuildTranslation(englishTerm, 0, true, isDebugMode, showTerms);
            }

            // The elapsed time covers both queries; the early return above adds its own time
            // before leaving.
            totalCost += stopWatch.ElapsedMilliseconds;
            return translatedTerm;
        }

        /// <summary>
        /// Debug marks, for example with termId 12 and term "Save": not found gives "(nt)Save", found
        /// gives "*Save", and found with showTerm gives "(12)*Save".
        /// </summary>
        private string BuildTranslation(string term, int termId, bool notFound, bool debugMode, bool showTerm)
        {
            // Null becomes an empty string, so callers never get null back.
            if (term == null)
            {
                term = "";
            }

            // Outside debug mode the found flag and the term ID have no effect on the result.
            if (!debugMode)
            {
                return term;
            }

            // debug mode
            if (notFound)
            {
                term = "(nt)" + term;
                return term;
            }

            term = "*" + term;
            if (showTerm)
            {
                term = $"({termId}){term}";
            }
            return term;
        }

        public string LastError { get => lastError; }

    }
}
