/*
 * Wraps a single SQLite async connection that serves as the app's local store. The constructor
 * opens the file at the given path and blocks until every listed table exists. After that, each
 * table gets the same family of helpers: Drop empties the table by dropping and recreating it, Get
 * reads every row, Save inserts one row, and Query runs caller-written SQL with bound arguments
 * and maps the rows into a chosen type. ExecuteTrans runs a batch of raw SQL statements as one
 * unit. Every member goes through the one connection field, so the constructor must finish before
 * any other call.
 */
using CommunityToolkit.Maui.Converters;
using Newtonsoft.Json;
using Sentry;
using SafetyInspection.Services;
using SQLite;
using SQLitePCL;
using System.Collections;
using ObdaRix.Models;

namespace SafetyInspection.Models {
    public class Database {
        /// <summary>
        /// The one connection behind every member; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        readonly SQLiteAsyncConnection _database;

        /// <summary>
        /// Runs synchronously: each Wait blocks the calling thread until that table is ready, so
        /// constructing this object on the UI thread stalls it until all the tables below are in
        /// place.
        /// </summary>
        public Database(string dbPath) {

            _database = new SQLiteAsyncConnection(dbPath);

            // CreateTableAsync builds the table from the type's mapping when it is absent and
            // keeps existing rows when it is present, so reopening an existing database file does
            // not lose data.
            _database.CreateTableAsync<menu>().Wait();
            _database.CreateTableAsync<cattype>().Wait();
            _database.CreateTableAsync<company>().Wait();
            _database.CreateTableAsync<jobTypes>().Wait();
            _database.CreateTableAsync<accountSettings>().Wait();
            _database.CreateTableAsync<severityRatings>().Wait();
            _database.CreateTableAsync<contributingFactors>().Wait();
            _database.CreateTableAsync<responsibleParties>().Wait();
            _database.CreateTableAsync<cat>().Wait();
            _database.CreateTableAsync<subcat>().Wait();
            _database.CreateTableAsync<jobBankGroups>().Wait();
            _database.CreateTableAsync<jobBankJobs>().Wait();
            _database.CreateTableAsync<jobBankJobsComments>().Wait();
            _database.CreateTableAsync<jobBankJobsGroupsXref>().Wait();
            _database.CreateTableAsync<syncTable>().Wait();
            _database.CreateTableAsync<jobs>().Wait();
            _database.CreateTableAsync<jobcomments>().Wait();
            _database.CreateTableAsync<jobcat>().Wait();
            _database.CreateTableAsync<jobsubcat>().Wait();
            _database.CreateTableAsync<jobpics>().Wait();
            // Backs the Popup helpers at the end of the class, which filter, insert and update
            // these rows.
            _database.CreateTableAsync<PopupItem>().Wait();

        }

        /// <summary>
        /// Each entry in the list is executed as a raw SQL statement with no bound parameters, in
        /// list order, inside one transaction. If any statement throws, the transaction is rolled
        /// back, and the exception surfaces when the returned task is awaited. An empty list runs
        /// nothing.
        /// </summary>
        public Task ExecuteTrans(ArrayList queries) {
            return _database.RunInTransactionAsync(
                    (conn) => {
                        // The foreach casts every ArrayList element to string, so a non-string
                        // element throws InvalidCastException partway through the batch.
                        foreach (string query in queries) {
                            conn.Execute(query);
                        }
                        conn.Commit();
                    }
                );
        }

        #region TablesMenu

        /// <summary>
        /// Empties the menu table by dropping and recreating it. The drop task is started but not
        /// awaited; the thread sleeps 250 ms and then blocks until the recreate finishes. The task
        /// returned is the drop's task, so the int a caller awaits comes from the drop, not from
        /// the create. When the method returns, the table already exists again and is empty.
        /// </summary>
        public Task<int> DropMenuAsync() {
            Task<int> retValue = _database.DropTableAsync<menu>();
            // A blocking wait on the caller's thread, placed between the queued drop and the
            // recreate below; every other Drop helper uses the same 250 ms pause.
            Task.Delay(250).Wait();
            _database.CreateTableAsync<menu>().Wait();
            return retValue;
        }

        /// <summary>
        /// Reads the whole table into memory; returns an empty list when the table has no rows.
        /// </summary>
        public Task<List<menu>> GetMenuAsync() {
            //Get all.
            return _database.Table<menu>().ToListAsync();
        }

        /// <summary>
        /// Always inserts and never updates, so saving the same object twice adds a second row
        /// unless the model's key mapping rejects it. The task's int is the insert count reported
        /// by the connection.
        /// </summary>
        public Task<int> SaveMenuAsync(menu _menuItem) {
            return _database.InsertAsync(_menuItem);
        }

        #endregion

        #region TablesCatType

        /// <summary>
        /// Same drop, pause and recreate sequence as the menu table, applied to cattype; any rows
        /// saved before the call are gone afterwards.
        /// </summary>
        public Task<int> DropCatTypeAsync() {
            Task<int> retValue = _database.DropTableAsync<cattype>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<cattype>().Wait();
            return retValue;
        }

        public Task<List<cattype>> GetCatTypeAsync() {
            //Get all.
            return _database.Table<cattype>().ToListAsync();
        }

        public Task<int> SaveCatTypeAsync(cattype _catTypeItem) {
            return _database.InsertAsync(_catTypeItem);
        }

        /// <summary>
        /// The query text is passed through as written, and each value in args binds in order to a
        /// ? placeholder. Result columns fill properties of cattype by name, and columns with no
        /// matching property are ignored. Example: "select * from cattype where id = ?" with args 3
        /// returns the matching rows, or an empty list.
        /// </summary>
        public async Task<List<cattype>> QueryCatTypeTable(string query, params object[] args) {
            var items = await _database.QueryAsync<cattype>(query, args);
            return items;
        }

        #endregion

        #region TablesCompany

        /// <summary>
        /// Recreates the company table empty; an await on the result gives the drop's int, not the
        /// create's.
        /// </summary>
        public Task<int> DropCompanyAsync() {
            Task<int> retValue = _database.DropTableAsync<company>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<company>().Wait();
            return retValue;
        }

        public Task<List<company>> GetCompanyAsync() {
            //Get all.
            return _database.Table<company>().ToListAsync();
        }

        /// <summary>
        /// Appends one company row; the caller must not expect an existing row to be replaced.
        /// </summary>
        public Task<int> SaveCompanyAsync(company _company) {
            return _database.InsertAsync(_company);
        }

        /// <summary>
        /// Runs exactly the same query call as QueryCompanyTable below, so either name gives
        /// identical results for the same SQL and arguments.
        /// </summary>
        public async Task<List<company>> QueryCompany(string query, params object[] args) {
            var items = await _database.QueryAsync<company>(query, args);
            return items;
        }

        public async Task<List<company>> QueryCompanyTable(string query, params object[] args) {
            var items = await _database.QueryAsync<company>(query, args);
            return items;
        }

        #endregion

        #region Tables JobTypes

        /// <summary>
        /// Clears job types through the drop and recreate sequence; the table exists again before
        /// this returns.
        /// </summary>
        public Task<int> DropJobTypesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobTypes>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobTypes>().Wait();
            return retValue;
        }

        public Task<List<jobTypes>> GetJobTypesAsync() {
            //Get all.
            return _database.Table<jobTypes>().ToListAsync();
        }

        public Task<int> SaveJobTypesAsync(jobTypes _jobType) {
            return _database.InsertAsync(_jobType);
        }

        /// <summary>
        /// Maps rows into jobTypes; arguments bind positionally to ? placeholders in the SQL text.
        /// </summary>
        public async Task<List<jobTypes>> QueryJobTypesTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobTypes>(query, args);
            return items;
        }

        #endregion Tables JobTypes

        #region Tables AccountSettings

        /// <summary>
        /// Drops and recreates the account settings table, so any locally stored settings rows are
        /// removed.
        /// </summary>
        public Task<int> DropAccountSettingsAsync() {
            Task<int> retValue = _database.DropTableAsync<accountSettings>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<accountSettings>().Wait();
            return retValue;
        }

        public Task<List<accountSettings>> GetAccountSettingsAsync() {
            //Get all.
            return _database.Table<accountSettings>().ToListAsync();
        }

        /// <summary>
        /// Inserts one settings row; repeated saves accumulate rows rather than overwrite.
        /// </summary>
        public Task<int> SaveAccountSettingsAsync(accountSettings _accountSettings) {
            return _database.InsertAsync(_accountSettings);
        }

        public async Task<List<accountSettings>> QueryAccountSettingsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<accountSettings>(query, args);
            return items;
        }

        #endregion Tables AccountSettings

        #region Tables SeverityRatings

        /// <summary>
        /// Recreates the severity ratings table empty, after the shared 250 ms blocking pause.
        /// </summary>
        public Task<int> DropSeverityRatingsAsync() {
            Task<int> retValue = _database.DropTableAsync<severityRatings>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<severityRatings>().Wait();
            return retValue;
        }

        public Task<List<severityRatings>> GetSeverityRatingsAsync() {
            //Get all.
            return _database.Table<severityRatings>().ToListAsync();
        }

        public Task<int> SaveSeverityRatingsAsync(severityRatings _severityRatings) {
            return _database.InsertAsync(_severityRatings);
        }

        /// <summary>
        /// Caller-written SQL over severity ratings; an unmatched filter yields an empty list, not
        /// null.
        /// </summary>
        public async Task<List<severityRatings>> QuerySeverityRatingsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<severityRatings>(query, args);
            return items;
        }

        #endregion Tables SeverityRatings

        #region Tables ContributingFactors

        /// <summary>
        /// Drop, pause and blocking recreate for contributing factors; the returned task belongs to
        /// the drop.
        /// </summary>
        public Task<int> DropContributingFactorsAsync() {
            Task<int> retValue = _database.DropTableAsync<contributingFactors>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<contributingFactors>().Wait();
            return retValue;
        }

        public Task<List<contributingFactors>> GetContributingFactorsAsync() {
            //Get all.
            return _database.Table<contributingFactors>().ToListAsync();
        }

        public Task<int> SaveContributingFactorsAsync(contributingFactors _contributingFactors) {
            return _database.InsertAsync(_contributingFactors);
        }

        /// <summary>
        /// Rows from the SQL map by column name onto contributingFactors properties.
        /// </summary>
        public async Task<List<contributingFactors>> QueryContributingFactorsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<contributingFactors>(query, args);
            return items;
        }

        #endregion Tables ContributingFactors

        #region Tables ResponsibleParties

        /// <summary>
        /// Empties the responsible parties table, leaving it recreated and empty on return.
        /// </summary>
        public Task<int> DropResponsiblePartiesAsync() {
            Task<int> retValue = _database.DropTableAsync<responsibleParties>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<responsibleParties>().Wait();
            return retValue;
        }

        public Task<List<responsibleParties>> GetResponsiblePartiesAsync() {
            //Get all.
            return _database.Table<responsibleParties>().ToListAsync();
        }

        public Task<int> SaveResponsiblePartiesAsync(responsibleParties _responsibleParties) {
            return _database.InsertAsync(_responsibleParties);
        }

        /// <summary>
        /// Query helper for responsibleParties; only the name is shortened, and the behaviour
        /// matches the other Query helpers.
        /// </summary>
        public async Task<List<responsibleParties>> QueryRPTable(string query, params object[] args) {
            var items = await _database.QueryAsync<responsibleParties>(query, args);
            return items;
        }

        /// <summary>
        /// Drop and recreate for the customer-excludes table; this creates the table if it was
        /// absent.
        /// </summary>
        public Task<int> DropResponsiblePartiesCustomerExcludesAsync() {
            Task<int> retValue = _database.DropTableAsync<responsiblePartiesCustomerExcludes>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<responsiblePartiesCustomerExcludes>().Wait();
            return retValue;
        }

        public Task<List<responsiblePartiesCustomerExcludes>> GetResponsiblePartiesCustomerExcludesAsync() {
            //Get all.
            return _database.Table<responsiblePartiesCustomerExcludes>().ToListAsync();
        }

        /// <summary>
        /// Appends one customer-excludes row without checking for an existing match.
        /// </summary>
        public Task<int> SaveResponsiblePartiesCustomerExcludesAsync(responsiblePartiesCustomerExcludes _responsiblePartiesCustomerExcludes) {
            return _database.InsertAsync(_responsiblePartiesCustomerExcludes);
        }


        /// <summary>
        /// Drop and recreate for the customer-includes table, with the same blocking pause.
        /// </summary>
        public Task<int> DropResponsiblePartiesCustomerIncludesAsync() {
            Task<int> retValue = _database.DropTableAsync<responsiblePartiesCustomerIncludes>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<responsiblePartiesCustomerIncludes>().Wait();

            return retValue;
        }

        public Task<List<responsiblePartiesCustomerIncludes>> GetResponsiblePartiesCustomerIncludesAsync() {
            //Get all.
            return _database.Table<responsiblePartiesCustomerIncludes>().ToListAsync();
        }

        public Task<int> SaveResponsiblePartiesCustomerIncludesAsync(responsiblePartiesCustomerIncludes _responsiblePartiesCustomerIncludes) {
            return _database.InsertAsync(_responsiblePartiesCustomerIncludes);
        }

        #endregion Tables ResponsibleParties

        #region Tables Cat (Category)

        /// <summary>
        /// Recreates the category table empty; anything that reads cat rows sees none until new
        /// rows are saved.
        /// </summary>
        public Task<int> DropCatAsync() {
            Task<int> retValue = _database.DropTableAsync<cat>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<cat>().Wait();
            return retValue;
        }

        public Task<List<cat>> GetCatAsync() {
            //Get all.
            return _database.Table<cat>().ToListAsync();
        }

        public Task<int> SaveCatAsync(cat _catItem) {
            return _database.InsertAsync(_catItem);
        }

        /// <summary>
        /// Maps rows into cat; a query that selects columns from other tables still works as long
        /// as the column names match cat properties.
        /// </summary>
        public async Task<List<cat>> QueryCatTable(string query, params object[] args) {
            var items = await _database.QueryAsync<cat>(query, args);
            return items;
        }

        #endregion Tables Cat (Category)

        #region Tables SubCat (Sub Category)

        /// <summary>
        /// Drops and recreates subcat using the same sequence as the other Drop helpers.
        /// </summary>
        public Task<int> DropSubCatAsync() {
            Task<int> retValue = _database.DropTableAsync<subcat>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<subcat>().Wait();
            return retValue;
        }

        public Task<List<subcat>> GetSubCatAsync() {
            //Get all.
            return _database.Table<subcat>().ToListAsync();
        }

        public Task<int> SaveSubCatAsync(subcat _subCatItem) {

            return _database.InsertAsync(_subCatItem);
        }

        /// <summary>
        /// Positional arguments bind to ? placeholders; the rows come back as subcat objects.
        /// </summary>
        public async Task<List<subcat>> QuerySubCatTable(string query, params object[] args) {
            var items = await _database.QueryAsync<subcat>(query, args);
            return items;
        }

        #endregion Tables SubCat (Sub Category)

        #region TablesJobBankGroups

        /// <summary>
        /// Clears the job bank groups table by dropping and recreating it.
        /// </summary>
        public Task<int> DropJobBankGroupsAsync() {
            Task<int> retValue = _database.DropTableAsync<jobBankGroups>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobBankGroups>().Wait();
            return retValue;
        }

        public Task<List<jobBankGroups>> GetJobBankGroupsAsync() {
            //Get all.
            return _database.Table<jobBankGroups>().ToListAsync();
        }

        /// <summary>
        /// Inserts one jobBankGroups row, whatever the parameter is named.
        /// </summary>
        public Task<int> SaveJobBankGroupsAsync(jobBankGroups _jobBankJobsGroupsXref) {
            return _database.InsertAsync(_jobBankJobsGroupsXref);
        }

        public async Task<List<jobBankGroups>> QueryJobBankGroupsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobBankGroups>(query, args);
            return items;
        }

        #endregion

        #region TablesJobBankJobs

        /// <summary>
        /// Recreates jobBankJobs empty; the await result is the drop's int.
        /// </summary>
        public Task<int> DropJobBankJobsAsync() {
            Task<int> retValue = _database.DropTableAsync<jobBankJobs>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobBankJobs>().Wait();
            return retValue;
        }

        public Task<List<jobBankJobs>> GetJobBankJobsAsync() {
            //Get all.
            return _database.Table<jobBankJobs>().ToListAsync();
        }

        public Task<int> SaveJobBankJobsAsync(jobBankJobs _jobBankJob) {
            return _database.InsertAsync(_jobBankJob);
        }

        /// <summary>
        /// Caller SQL over job bank jobs; an empty match gives an empty list.
        /// </summary>
        public async Task<List<jobBankJobs>> QueryJobBankJobsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobBankJobs>(query, args);
            return items;
        }

        #endregion

        #region TablesJobBankJobsComments

        /// <summary>
        /// Drop and recreate for job bank comments, which blocks the caller for at least 250 ms.
        /// </summary>
        public Task<int> DropJobBankCommentsAsync() {
            Task<int> retValue = _database.DropTableAsync<jobBankJobsComments>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobBankJobsComments>().Wait();
            return retValue;
        }

        public Task<List<jobBankJobsComments>> GetJobBankCommentsAsync() {
            //Get all.
            return _database.Table<jobBankJobsComments>().ToListAsync();
        }

        public Task<int> SaveJobBankCommentsAsync(jobBankJobsComments _jobBankJobsComments) {
            return _database.InsertAsync(_jobBankJobsComments);
        }

        /// <summary>
        /// Rows map by column name onto jobBankJobsComments.
        /// </summary>
        public async Task<List<jobBankJobsComments>> QueryJobBankJobsCommentsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobBankJobsComments>(query, args);
            return items;
        }

        #endregion

        #region TablesJobBankJobsGroupsXref

        /// <summary>
        /// Empties the job bank jobs-to-groups table, leaving it recreated before return.
        /// </summary>
        public Task<int> DropJobBankJobsGroupsXrefAsync() {
            Task<int> retValue = _database.DropTableAsync<jobBankJobsGroupsXref>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobBankJobsGroupsXref>().Wait();
            return retValue;
        }

        public Task<List<jobBankJobsGroupsXref>> GetJobBankJobsGroupsXrefAsync() {
            //Get all.
            return _database.Table<jobBankJobsGroupsXref>().ToListAsync();
        }

        /// <summary>
        /// Appends one jobs-to-groups row; saving the same pair twice stores it twice unless the
        /// model forbids it.
        /// </summary>
        public Task<int> SaveJobBankJobsGroupsXrefAsync(jobBankJobsGroupsXref _jobBankJobsGroupsXref) {
            return _database.InsertAsync(_jobBankJobsGroupsXref);
        }

        #endregion

        #region TablesSyncTables

        /// <summary>
        /// Drops and recreates syncTable, so every stored sync row is cleared.
        /// </summary>
        public Task<int> DropSyncTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<syncTable>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<syncTable>().Wait();
            return retValue;
        }

        public Task<List<syncTable>> GetSyncTablesAsync() {
            //Get all.
            return _database.Table<syncTable>().ToListAsync();
        }

        public Task<int> SaveSyncTablesAsync(syncTable _syncTable) {
            return _database.InsertAsync(_syncTable);
        }

        /// <summary>
        /// Query helper for syncTable rows; arguments bind in order.
        /// </summary>
        public async Task<List<syncTable>> QuerySyncTable(string query, params object[] args) {
            var items = await _database.QueryAsync<syncTable>(query, args);
            return items;
        }

        #endregion

        #region TablesJobs

        /// <summary>
        /// Recreates the jobs table empty after the shared pause.
        /// </summary>
        public Task<int> DropJobsTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobs>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobs>().Wait();
            return retValue;
        }

        public Task<List<jobs>> GetJobsTablesAsync() {
            //Get all.
            return _database.Table<jobs>().ToListAsync();
        }

        public Task<int> SaveJobsTablesAsync(jobs _job) {
            return _database.InsertAsync(_job);
        }

        /// <summary>
        /// Chosen when the caller passes only the SQL string, because C# prefers this non-params
        /// overload; it always runs the query, so the SQL must contain no placeholders.
        /// </summary>
        public async Task<List<jobs>> QueryJobsTable(string query) {
            var items = await _database.QueryAsync<jobs>(query);
            return items;
        }

        /// <summary>
        /// Runs the query only when at least one argument is given. Passing an explicit empty
        /// array, as in QueryJobsTable(sql, new object[0]), returns a new empty list without
        /// touching the database.
        /// </summary>
        public async Task<List<jobs>> QueryJobsTable(string query, params object[] args) {
            List<jobs> items = new List<jobs>();
            if (args.Length != 0) {
                items = await _database.QueryAsync<jobs>(query, args);
            }

            return items;
        }


        /// <summary>
        /// Maps rows into job, which is not among the tables created in the constructor; QueryAsync
        /// fills any type whose properties match the selected column names.
        /// </summary>
        public async Task<List<job>> QueryJobTable(string query, params object[] args) {
            var items = await _database.QueryAsync<job>(query, args);
            return items;
        }

        #endregion

        #region TablesJobsComments

        /// <summary>
        /// Drop and recreate for job comments; all comment rows are lost.
        /// </summary>
        public Task<int> DropJobsCommentsTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobcomments>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobcomments>().Wait();
            return retValue;
        }

        public Task<List<jobcomments>> GetJobsCommentsTablesAsync() {
            //Get all.
            return _database.Table<jobcomments>().ToListAsync();
        }

        public Task<int> SaveJobsCommentsTablesAsync(jobcomments _jobComments) {
            return _database.InsertAsync(_jobComments);
        }

        /// <summary>
        /// Rows map onto jobcomments by column name.
        /// </summary>
        public async Task<List<jobcomments>> QueryJobsCommentsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobcomments>(query, args);
            return items;
        }

        #endregion

        #region TablesJobCats

        /// <summary>
        /// Empties jobcat by dropping and recreating it.
        /// </summary>
        public Task<int> DropJobCatTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobcat>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobcat>().Wait();
            return retValue;
        }

        public Task<List<jobcat>> GetJobCatTablesAsync() {
            //Get all.
            return _database.Table<jobcat>().ToListAsync();
        }

        public Task<int> SaveJobCatTablesAsync(jobcat _jobcat) {
            return _database.InsertAsync(_jobcat);
        }

        /// <summary>
        /// Caller SQL over job categories with positional arguments.
        /// </summary>
        public async Task<List<jobcat>> QueryJobCatTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobcat>(query, args);
            return items;
        }

        #endregion

        #region TablesJobSubCats

        /// <summary>
        /// Recreates jobsubcat empty, blocking on the create.
        /// </summary>
        public Task<int> DropJobSubCatTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobsubcat>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobsubcat>().Wait();
            return retValue;
        }

        public Task<List<jobsubcat>> GetJobSubCatTablesAsync() {
            //Get all.
            return _database.Table<jobsubcat>().ToListAsync();
        }

        public Task<int> SaveJobSubCatTablesAsync(jobsubcat _jobSubCat) {
            return _database.InsertAsync(_jobSubCat);
        }

        public async Task<List<jobsubcat>> QueryJobSubCatTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobsubcat>(query, args);
            return items;
        }

        /// <summary>
        /// Maps rows into subCatDisplay, which need not be a table; the SQL's column aliases must
        /// match its property names to fill them.
        /// </summary>
        public async Task<List<subCatDisplay>> QueryJobSubCatDisplayTable(string query, params object[] args) {
            var items = await _database.QueryAsync<subCatDisplay>(query, args);
            return items;
        }

        #endregion

        #region TablesJobPics

        /// <summary>
        /// Drops and recreates jobpics, so all stored photo rows are removed.
        /// </summary>
        public Task<int> DropJobPicsTablesAsync() {
            Task<int> retValue = _database.DropTableAsync<jobpics>();
            Task.Delay(250).Wait();
            _database.CreateTableAsync<jobpics>().Wait();
            return retValue;
        }

        public Task<List<jobpics>> GetJobPicsTablesAsync() {
            //Get all.
            return _database.Table<jobpics>().ToListAsync();
        }

        public Task<int> SaveJobPicsTablesAsync(jobpics _jobPics) {
            return _database.InsertAsync(_jobPics);
        }

        /// <summary>
        /// Query helper for jobpics rows; arguments bind to ? placeholders in order.
        /// </summary>
        public async Task<List<jobpics>> QueryJobPicsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobpics>(query, args);
            return items;
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// Maps arbitrary SQL results into jobobs, which is not a table created in the constructor;
        /// only the column names in the query decide which properties are filled.
        /// </summary>
        public async Task<List<jobobs>> QueryJobObsTable(string query, params object[] args) {
            var items = await _database.QueryAsync<jobobs>(query, args);
            return items;
        }

        #endregion HelperMethods

        #region Popup
        /// <summary>
        /// The Where lambda becomes an SQL filter on the Id column, matched against the userId
        /// argument; the result is a list, empty when no row has that id.
        /// </summary>
        public Task<List<PopupItem>> GetPopupItemAsync(int userId) {
            return _database.Table<PopupItem>().Where(i => i.Id == userId).ToListAsync();
        }

        /// <summary>
        /// Inserts a new popup row; for a row that already exists, use the update helper below.
        /// </summary>
        public Task SavePopupItemAsync(PopupItem _popupItem) {
            return _database.InsertAsync(_popupItem);
        }

        /// <summary>
        /// UpdateAsync finds the row by the item's primary key. The non-generic Task hides the
        /// updated-row count, so a missing row is not reported to the caller.
        /// </summary>
        public Task UpdatePopupItemAsync(PopupItem _popupItem) {
            //Save item
            return _database.UpdateAsync(_popupItem);
        }
        #endregion
    }
}
