namespace Privobex.AlreFen.Data;

#nullable enable

public static partial class DB
{
    public sealed partial class Context
    {
        /// <summary>
        /// Asynchronously invokes the ScheduledTasks_UpdateScheduledTask database stored procedure.
        /// </summary>
        /// <param name="ScheduledTask_Id"></param>
        /// <param name="CronExpression_Text"></param>
        /// <param name="Active_Indicator"></param>
        public global::System.Threading.Tasks.Task ScheduledTasks_UpdateScheduledTaskAsync(global::System.Int32? ScheduledTask_Id, global::System.String? CronExpression_Text, global::Privobex.Data.YNIndicator? Active_Indicator)
            => this.ExecuteNonQueryAsync("ScheduledTasks_UpdateScheduledTask", ArgFactory.ScheduledTasks_UpdateScheduledTask(ScheduledTask_Id, CronExpression_Text, Active_Indicator));
        
        /// <summary>
        /// Invokes the Security_AddPrivilege database stored procedure.
        /// </summary>
        /// <param name="Privilege_Id"></param>
        /// <param name="Principal_Name"></param>
        /// <param name="PrincipalType_Code"></param>
        /// <param name="Role_Id"></param>
        /// <param name="Feed_Id"></param>
        /// <param name="FeedGroup_Id"></param>
        /// <param name="PrivilegeType_Code"></param>
        public global::System.Int32? Security_AddPrivilege(global::System.Int32? Privilege_Id, global::System.String? Principal_Name, global::System.String? PrincipalType_Code, global::System.Int32? Role_Id, global::System.Int32? Feed_Id, global::System.Int32? FeedGroup_Id, global::System.String? PrivilegeType_Code)
            => this.ExecuteScalar<global::System.Int32?>("Security_AddPrivilege", ArgFactory.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, Feed_Id, FeedGroup_Id, PrivilegeType_Code), 0);
        
        /// <summary>
        /// Asynchronously invokes the Security_AddPrivilege database stored procedure.
        /// </summary>
        /// <param name="Privilege_Id"></param>
        /// <param name="Principal_Name"></param>
        /// <param name="PrincipalType_Code"></param>
        /// <param name="Role_Id"></param>
        /// <param name="Feed_Id"></param>
        /// <param name="FeedGroup_Id"></param>
        /// <param name="PrivilegeType_Code"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> Security_AddPrivilegeAsync(global::System.Int32? Privilege_Id, global::System.String? Principal_Name, global::System.String? PrincipalType_Code, global::System.Int32? Role_Id, global::System.Int32? Feed_Id, global::System.Int32? FeedGroup_Id, global::System.String? PrivilegeType_Code)
            => this.ExecuteScalarAsync<global::System.Int32?>("Security_AddPrivilege", ArgFactory.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, Feed_Id, FeedGroup_Id, PrivilegeType_Code), 0);
        
        /// <summary>
        /// Invokes the Security_CreateOrUpdateRole database stored procedure.
        /// </summary>
        /// <param name="Role_Id"></param>
        /// <param name="Role_Name"></param>
        /// <param name="Role_Description"></param>
        /// <param name="Tasks_Csv"></param>
        public global::System.Int32? Security_CreateOrUpdateRole(global::System.Int32? Role_Id, global::System.String? Role_Name, global::System.String? Role_Description, global::System.String? Tasks_Csv)
            => this.ExecuteScalar<global::System.Int32?>("Security_CreateOrUpdateRole", ArgFactory.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv), 0);
        
        /// <summary>
        /// Asynchronously invokes the Security_CreateOrUpdateRole database stored procedure.
        /// </summary>
        /// <param name="Role_Id"></param>
        /// <param name="Role_Name"></param>
        /// <param name="Role_Description"></param>
        /// <param name="Tasks_Csv"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> Security_CreateOrUpdateRoleAsync(global::System.Int32? Role_Id, global::System.String? Role_Name, global::System.String? Role_Description, global::System.String? Tasks_Csv)
            => this.ExecuteScalarAsync<global::System.Int32?>("Security_CreateOrUpdateRole", ArgFactory.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv), 0);
        
        /// <summary>
        /// Invokes the Security_DeleteRole database stored procedure.
        /// </summary>
        /// <param name="Role_Id"></param>
        public void Security_DeleteRole(global::System.Int32? Role_Id)
            => this.ExecuteNonQuery("Security_DeleteRole", ArgFactory.Security_DeleteRole(Role_Id));
        
        /// <summary>
        /// Asynchronously invokes the Security_DeleteRole database stored procedure.
        /// </summary>
        /// <param name="Role_Id"></param>
        public global::System.Threading.Tasks.Task Security_DeleteRoleAsync(global::System.Int32? Role_Id)
            => this.ExecuteNonQueryAsync("Security_DeleteRole", ArgFactory.Security_DeleteRole(Role_Id));
        
        /// <summary>
        /// Invokes the Security_GetPrivileges database stored procedure.
        /// </summary>
        /// <param name="PrincipalType_Code"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Privileges_Extended> Security_GetPrivileges(global::System.String? PrincipalType_Code = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Privileges_Extended>("Security_GetPrivileges", ArgFactory.Security_GetPrivileges(PrincipalType_Code));
        
        /// <summary>
        /// Asynchronously invokes the Security_GetPrivileges database stored procedure.
        /// </summary>
        /// <param name="PrincipalType_Code"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Privileges_Extended>> Security_GetPrivilegesAsync(global::System.String? PrincipalType_Code = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Privileges_Extended>("Security_GetPrivileges", ArgFactory.Security_GetPrivileges(PrincipalType_Code));
        
        /// <summary>
        /// Invokes the Security_GetRoles database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Roles> Security_GetRoles(global::System.Int32? Role_Id = default)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Roles>("Security_GetRoles", ArgFactory.Security_GetRoles(Role_Id));
        
        /// <summary>
        /// Asynchronously invokes the Security_GetRoles database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Roles>> Security_GetRolesAsync(global::System.Int32? Role_Id = default)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Roles>("Security_GetRoles", ArgFactory.Security_GetRoles(Role_Id));
        
        /// <summary>
        /// Invokes the Security_GetRoleTasks database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.RoleTasks_Extended> Security_GetRoleTasks(global::System.Int32? Role_Id = default)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.RoleTasks_Extended>("Security_GetRoleTasks", ArgFactory.Security_GetRoleTasks(Role_Id));
        
        /// <summary>
        /// Asynchronously invokes the Security_GetRoleTasks database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.RoleTasks_Extended>> Security_GetRoleTasksAsync(global::System.Int32? Role_Id = default)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.RoleTasks_Extended>("Security_GetRoleTasks", ArgFactory.Security_GetRoleTasks(Role_Id));
        
        /// <summary>
        /// Invokes the Security_GetTasks database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Tasks> Security_GetTasks()
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Tasks>("Security_GetTasks", ArgFactory.Security_GetTasks());
        
        /// <summary>
        /// Asynchronously invokes the Security_GetTasks database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Tasks>> Security_GetTasksAsync()
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Tasks>("Security_GetTasks", ArgFactory.Security_GetTasks());
        
        /// <summary>
        /// Invokes the Security_RemovePrivilege database stored procedure.
        /// </summary>
        /// <param name="Privilege_Id"></param>
        public void Security_RemovePrivilege(global::System.Int32? Privilege_Id)
            => this.ExecuteNonQuery("Security_RemovePrivilege", ArgFactory.Security_RemovePrivilege(Privilege_Id));
        
        /// <summary>
        /// Asynchronously invokes the Security_RemovePrivilege database stored procedure.
        /// </summary>
        /// <param name="Privilege_Id"></param>
        public global::System.Threading.Tasks.Task Security_RemovePrivilegeAsync(global::System.Int32? Privilege_Id)
            => this.ExecuteNonQueryAsync("Security_RemovePrivilege", ArgFactory.Security_RemovePrivilege(Privilege_Id));
        
        /// <summary>
        /// Invokes the TemporaryFiles_DeleteFile database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        public void TemporaryFiles_DeleteFile(global::System.String? File_Name)
            => this.ExecuteNonQuery("TemporaryFiles_DeleteFile", ArgFactory.TemporaryFiles_DeleteFile(File_Name));
        
        /// <summary>
        /// Asynchronously invokes the TemporaryFiles_DeleteFile database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        public global::System.Threading.Tasks.Task TemporaryFiles_DeleteFileAsync(global::System.String? File_Name)
            => this.ExecuteNonQueryAsync("TemporaryFiles_DeleteFile", ArgFactory.TemporaryFiles_DeleteFile(File_Name));
        
        /// <summary>
        /// Invokes the TemporaryFiles_GetFiles database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.TemporaryFiles> TemporaryFiles_GetFiles(global::System.String? File_Name = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.TemporaryFiles>("TemporaryFiles_GetFiles", ArgFactory.TemporaryFiles_GetFiles(File_Name));
        
        /// <summary>
        /// Asynchronously invokes the TemporaryFiles_GetFiles database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.TemporaryFiles>> TemporaryFiles_GetFilesAsync(global::System.String? File_Name = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.TemporaryFiles>("TemporaryFiles_GetFiles", ArgFactory.TemporaryFiles_GetFiles(File_Name));
        
        /// <summary>
        /// Invokes the TemporaryFiles_WriteFile database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        /// <param name="Content_Bytes"></param>
        public void TemporaryFiles_WriteFile(global::System.String? File_Name, global::Privobex.Data.VarBinaryInput Content_Bytes)
            => this.ExecuteNonQuery("TemporaryFiles_WriteFile", ArgFactory.TemporaryFiles_WriteFile(File_Name, Content_Bytes));
        
        /// <summary>
        /// Asynchronously invokes the TemporaryFiles_WriteFile database stored procedure.
        /// </summary>
        /// <param name="File_Name"></param>
        /// <param name="Content_Bytes"></param>
        public global::System.Threading.Tasks.Task TemporaryFiles_WriteFileAsync(global::System.String? File_Name, global::Privobex.Data.VarBinaryInput Content_Bytes)
            => this.ExecuteNonQueryAsync("TemporaryFiles_WriteFile", ArgFactory.TemporaryFiles_WriteFile(File_Name, Content_Bytes));
        
        /// <summary>
        /// Invokes the Universal_CreateOrUpdatePackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="Virtual_Indicator"></param>
        /// <param name="Constructed_Date"></param>
        public void Universal_CreateOrUpdatePackageVersion(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::Privobex.Data.YNIndicator? Virtual_Indicator, global::System.DateTime? Constructed_Date)
            => this.ExecuteNonQuery("Universal_CreateOrUpdatePackageVersion", ArgFactory.Universal_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Virtual_Indicator, Constructed_Date));
        
        /// <summary>
        /// Asynchronously invokes the Universal_CreateOrUpdatePackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="Virtual_Indicator"></param>
        /// <param name="Constructed_Date"></param>
        public global::System.Threading.Tasks.Task Universal_CreateOrUpdatePackageVersionAsync(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::Privobex.Data.YNIndicator? Virtual_Indicator, global::System.DateTime? Constructed_Date)
            => this.ExecuteNonQueryAsync("Universal_CreateOrUpdatePackageVersion", ArgFactory.Universal_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Virtual_Indicator, Constructed_Date));
        
        /// <summary>
        /// Invokes the Universal_GetLatestPackageVersions database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="StableOnly_Indicator"></param>
        /// <param name="SearchTerm_Text"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended> Universal_GetLatestPackageVersions(global::System.Int32? Feed_Id, global::Privobex.Data.YNIndicator? StableOnly_Indicator = default, global::System.String? SearchTerm_Text = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetLatestPackageVersions", ArgFactory.Universal_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
        
        /// <summary>
        /// Asynchronously invokes the Universal_GetLatestPackageVersions database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="StableOnly_Indicator"></param>
        /// <param name="SearchTerm_Text"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>> Universal_GetLatestPackageVersionsAsync(global::System.Int32? Feed_Id, global::Privobex.Data.YNIndicator? StableOnly_Indicator = default, global::System.String? SearchTerm_Text = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetLatestPackageVersions", ArgFactory.Universal_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
        
        /// <summary>
        /// Invokes the Universal_GetPackageCount database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="IncludeVersions_Indicator"></param>
        /// <param name="Package_Count"></param>
        public global::System.Int32? Universal_GetPackageCount(global::System.Int32? Feed_Id, global::Privobex.Data.YNIndicator? IncludeVersions_Indicator, global::System.Int32? Package_Count = default)
            => this.ExecuteScalar<global::System.Int32?>("Universal_GetPackageCount", ArgFactory.Universal_GetPackageCount(Feed_Id, IncludeVersions_Indicator, Package_Count), 2);
        
        /// <summary>
        /// Asynchronously invokes the Universal_GetPackageCount database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="IncludeVersions_Indicator"></param>
        /// <param name="Package_Count"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> Universal_GetPackageCountAsync(global::System.Int32? Feed_Id, global::Privobex.Data.YNIndicator? IncludeVersions_Indicator, global::System.Int32? Package_Count = default)
            => this.ExecuteScalarAsync<global::System.Int32?>("Universal_GetPackageCount", ArgFactory.Universal_GetPackageCount(Feed_Id, IncludeVersions_Indicator, Package_Count), 2);
        
        /// <summary>
        /// Invokes the Universal_GetPackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="PackageType_Name"></param>
        /// <param name="PackageGroup_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Package_Version"></param>
        /// <param name="Qualifier_Text"></param>
        public global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended Universal_GetPackageVersion(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::System.String? PackageType_Name = null, global::System.String? PackageGroup_Name = null, global::System.String? Package_Name = null, global::System.String? Package_Version = null, global::System.String? Qualifier_Text = null)
            => this.ExecuteRow<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetPackageVersion", ArgFactory.Universal_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
        
        /// <summary>
        /// Asynchronously invokes the Universal_GetPackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="PackageType_Name"></param>
        /// <param name="PackageGroup_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Package_Version"></param>
        /// <param name="Qualifier_Text"></param>
        public global::System.Threading.Tasks.Task<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended> Universal_GetPackageVersionAsync(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::System.String? PackageType_Name = null, global::System.String? PackageGroup_Name = null, global::System.String? Package_Name = null, global::System.String? Package_Version = null, global::System.String? Qualifier_Text = null)
            => this.ExecuteRowAsync<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetPackageVersion", ArgFactory.Universal_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
        
        /// <summary>
        /// Invokes the Universal_GetPackageVersions database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="Group_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Version_Text"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended> Universal_GetPackageVersions(global::System.Int32? Feed_Id, global::System.String? Group_Name, global::System.String? Package_Name, global::System.String? Version_Text = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetPackageVersions", ArgFactory.Universal_GetPackageVersions(Feed_Id, Group_Name, Package_Name, Version_Text));
        
        /// <summary>
        /// Asynchronously invokes the Universal_GetPackageVersions database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="Group_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Version_Text"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>> Universal_GetPackageVersionsAsync(global::System.Int32? Feed_Id, global::System.String? Group_Name, global::System.String? Package_Name, global::System.String? Version_Text = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.UniversalFeedPackageVersions_Extended>("Universal_GetPackageVersions", ArgFactory.Universal_GetPackageVersions(Feed_Id, Group_Name, Package_Name, Version_Text));
        
        /// <summary>
        /// Invokes the Universal_ImportPackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageType_Name"></param>
        /// <param name="PackageGroup_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Package_Version"></param>
        /// <param name="Qualifier_Text"></param>
        /// <param name="Published_Date"></param>
        /// <param name="Package_Size"></param>
        /// <param name="Download_Count"></param>
        /// <param name="LastDownloaded_Date"></param>
        /// <param name="Cached_Indicator"></param>
        /// <param name="Listed_Indicator"></param>
        /// <param name="Manifest_Bytes"></param>
        /// <param name="Hash_MD5_Bytes"></param>
        /// <param name="Hash_SHA1_Bytes"></param>
        /// <param name="Hash_SHA256_Bytes"></param>
        /// <param name="Hash_SHA512_Bytes"></param>
        /// <param name="Virtual_Indicator"></param>
        /// <param name="Constructed_Date"></param>
        /// <param name="PackageName_Id"></param>
        public global::System.Int32? Universal_ImportPackageVersion(global::System.Int32? Feed_Id, global::System.String? PackageType_Name, global::System.String? PackageGroup_Name, global::System.String? Package_Name, global::System.String? Package_Version, global::System.String? Qualifier_Text, global::System.DateTime? Published_Date, global::System.Int64? Package_Size, global::System.Int64? Download_Count, global::System.DateTime? LastDownloaded_Date, global::Privobex.Data.YNIndicator? Cached_Indicator, global::Privobex.Data.YNIndicator? Listed_Indicator, global::Privobex.Data.VarBinaryInput Manifest_Bytes, global::System.Byte[]? Hash_MD5_Bytes, global::System.Byte[]? Hash_SHA1_Bytes, global::System.Byte[]? Hash_SHA256_Bytes, global::System.Byte[]? Hash_SHA512_Bytes, global::Privobex.Data.YNIndicator? Virtual_Indicator, global::System.DateTime? Constructed_Date, global::System.Int32? PackageName_Id = default)
            => this.ExecuteScalar<global::System.Int32?>("Universal_ImportPackageVersion", ArgFactory.Universal_ImportPackageVersion(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Virtual_Indicator, Constructed_Date, PackageName_Id), 19);
        
        /// <summary>
        /// Asynchronously invokes the Universal_ImportPackageVersion database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageType_Name"></param>
        /// <param name="PackageGroup_Name"></param>
        /// <param name="Package_Name"></param>
        /// <param name="Package_Version"></param>
        /// <param name="Qualifier_Text"></param>
        /// <param name="Published_Date"></param>
        /// <param name="Package_Size"></param>
        /// <param name="Download_Count"></param>
        /// <param name="LastDownloaded_Date"></param>
        /// <param name="Cached_Indicator"></param>
        /// <param name="Listed_Indicator"></param>
        /// <param name="Manifest_Bytes"></param>
        /// <param name="Hash_MD5_Bytes"></param>
        /// <param name="Hash_SHA1_Bytes"></param>
        /// <param name="Hash_SHA256_Bytes"></param>
        /// <param name="Hash_SHA512_Bytes"></param>
        /// <param name="Virtual_Indicator"></param>
        /// <param name="Constructed_Date"></param>
        /// <param name="PackageName_Id"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> Universal_ImportPackageVersionAsync(global::System.Int32? Feed_Id, global::System.String? PackageType_Name, global::System.String? PackageGroup_Name, global::System.String? Package_Name, global::System.String? Package_Version, global::System.String? Qualifier_Text, global::System.DateTime? Published_Date, global::System.Int64? Package_Size, global::System.Int64? Download_Count, global::System.DateTime? LastDownloaded_Date, global::Privobex.Data.YNIndicator? Cached_Indicator, global::Privobex.Data.YNIndicator? Listed_Indicator, global::Privobex.Data.VarBinaryInput Manifest_Bytes, global::System.Byte[]? Hash_MD5_Bytes, global::System.Byte[]? Hash_SHA1_Bytes, global::System.Byte[]? Hash_SHA256_Bytes, global::System.Byte[]? Hash_SHA512_Bytes, global::Privobex.Data.YNIndicator? Virtual_Indicator, global::System.DateTime? Constructed_Date, global::System.Int32? PackageName_Id = default)
            => this.ExecuteScalarAsync<global::System.Int32?>("Universal_ImportPackageVersion", ArgFactory.Universal_ImportPackageVersion(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Virtual_Indicator, Constructed_Date, PackageName_Id), 19);
        
        /// <summary>
        /// Invokes the Universal_SetConstructed database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="Constructed_Date"></param>
        public void Universal_SetConstructed(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::System.DateTime? Constructed_Date)
            => this.ExecuteNonQuery("Universal_SetConstructed", ArgFactory.Universal_SetConstructed(Feed_Id, PackageVersion_Id, Constructed_Date));
        
        /// <summary>
        /// Asynchronously invokes the Universal_SetConstructed database stored procedure.
        /// </summary>
        /// <param name="Feed_Id"></param>
        /// <param name="PackageVersion_Id"></param>
        /// <param name="Constructed_Date"></param>
        public global::System.Threading.Tasks.Task Universal_SetConstructedAsync(global::System.Int32? Feed_Id, global::System.Int32? PackageVersion_Id, global::System.DateTime? Constructed_Date)
            => this.ExecuteNonQueryAsync("Universal_SetConstructed", ArgFactory.Universal_SetConstructed(Feed_Id, PackageVersion_Id, Constructed_Date));
        
        /// <summary>
        /// Invokes the UserConfiguration_GetUserConfiguration database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.UserConfiguration> UserConfiguration_GetUserConfiguration(global::System.String? User_Name = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.UserConfiguration>("UserConfiguration_GetUserConfiguration", ArgFactory.UserConfiguration_GetUserConfiguration(User_Name));
        
        /// <summary>
        /// Asynchronously invokes the UserConfiguration_GetUserConfiguration database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.UserConfiguration>> UserConfiguration_GetUserConfigurationAsync(global::System.String? User_Name = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.UserConfiguration>("UserConfiguration_GetUserConfiguration", ArgFactory.UserConfiguration_GetUserConfiguration(User_Name));
        
        /// <summary>
        /// Invokes the UserConfiguration_GetValue database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Key_Name"></param>
        /// <param name="Value_Text"></param>
        public global::System.String? UserConfiguration_GetValue(global::System.String? User_Name, global::System.String? Key_Name, global::System.String? Value_Text = null)
            => this.ExecuteScalar<global::System.String?>("UserConfiguration_GetValue", ArgFactory.UserConfiguration_GetValue(User_Name, Key_Name, Value_Text), 2);
        
        /// <summary>
        /// Asynchronously invokes the UserConfiguration_GetValue database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Key_Name"></param>
        /// <param name="Value_Text"></param>
        public global::System.Threading.Tasks.Task<global::System.String?> UserConfiguration_GetValueAsync(global::System.String? User_Name, global::System.String? Key_Name, global::System.String? Value_Text = null)
            => this.ExecuteScalarAsync<global::System.String?>("UserConfiguration_GetValue", ArgFactory.UserConfiguration_GetValue(User_Name, Key_Name, Value_Text), 2);
        
        /// <summary>
        /// Invokes the UserConfiguration_SetValue database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Key_Name"></param>
        /// <param name="Value_Text"></param>
        public void UserConfiguration_SetValue(global::System.String? User_Name, global::System.String? Key_Name, global::System.String? Value_Text = null)
            => this.ExecuteNonQuery("UserConfiguration_SetValue", ArgFactory.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text));
        
        /// <summary>
        /// Asynchronously invokes the UserConfiguration_SetValue database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Key_Name"></param>
        /// <param name="Value_Text"></param>
        public global::System.Threading.Tasks.Task UserConfiguration_SetValueAsync(global::System.String? User_Name, global::System.String? Key_Name, global::System.String? Value_Text = null)
            => this.ExecuteNonQueryAsync("UserConfiguration_SetValue", ArgFactory.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text));
        
        /// <summary>
        /// Invokes the UserDirectories_CreateOrUpdateDirectory database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Name"></param>
        /// <param name="UserDirectory_Configuration"></param>
        /// <param name="Enabled_Indicator"></param>
        /// <param name="UserDirectory_Id"></param>
        public global::System.Int32? UserDirectories_CreateOrUpdateDirectory(global::System.String? UserDirectory_Name, global::System.String? UserDirectory_Configuration, global::Privobex.Data.YNIndicator? Enabled_Indicator = default, global::System.Int32? UserDirectory_Id = default)
            => this.ExecuteScalar<global::System.Int32?>("UserDirectories_CreateOrUpdateDirectory", ArgFactory.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id), 3);
        
        /// <summary>
        /// Asynchronously invokes the UserDirectories_CreateOrUpdateDirectory database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Name"></param>
        /// <param name="UserDirectory_Configuration"></param>
        /// <param name="Enabled_Indicator"></param>
        /// <param name="UserDirectory_Id"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> UserDirectories_CreateOrUpdateDirectoryAsync(global::System.String? UserDirectory_Name, global::System.String? UserDirectory_Configuration, global::Privobex.Data.YNIndicator? Enabled_Indicator = default, global::System.Int32? UserDirectory_Id = default)
            => this.ExecuteScalarAsync<global::System.Int32?>("UserDirectories_CreateOrUpdateDirectory", ArgFactory.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id), 3);
        
        /// <summary>
        /// Invokes the UserDirectories_DeleteDirectory database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Id"></param>
        public void UserDirectories_DeleteDirectory(global::System.Int32? UserDirectory_Id)
            => this.ExecuteNonQuery("UserDirectories_DeleteDirectory", ArgFactory.UserDirectories_DeleteDirectory(UserDirectory_Id));
        
        /// <summary>
        /// Asynchronously invokes the UserDirectories_DeleteDirectory database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Id"></param>
        public global::System.Threading.Tasks.Task UserDirectories_DeleteDirectoryAsync(global::System.Int32? UserDirectory_Id)
            => this.ExecuteNonQueryAsync("UserDirectories_DeleteDirectory", ArgFactory.UserDirectories_DeleteDirectory(UserDirectory_Id));
        
        /// <summary>
        /// Invokes the UserDirectories_GetDirectories database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.UserDirectories> UserDirectories_GetDirectories()
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.UserDirectories>("UserDirectories_GetDirectories", ArgFactory.UserDirectories_GetDirectories());
        
        /// <summary>
        /// Asynchronously invokes the UserDirectories_GetDirectories database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.UserDirectories>> UserDirectories_GetDirectoriesAsync()
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.UserDirectories>("UserDirectories_GetDirectories", ArgFactory.UserDirectories_GetDirectories());
        
        /// <summary>
        /// Invokes the UserDirectories_SetEnabled database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Id"></param>
        /// <param name="Enabled_Indicator"></param>
        public void UserDirectories_SetEnabled(global::System.Int32? UserDirectory_Id, global::Privobex.Data.YNIndicator? Enabled_Indicator)
            => this.ExecuteNonQuery("UserDirectories_SetEnabled", ArgFactory.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator));
        
        /// <summary>
        /// Asynchronously invokes the UserDirectories_SetEnabled database stored procedure.
        /// </summary>
        /// <param name="UserDirectory_Id"></param>
        /// <param name="Enabled_Indicator"></param>
        public global::System.Threading.Tasks.Task UserDirectories_SetEnabledAsync(global::System.Int32? UserDirectory_Id, global::Privobex.Data.YNIndicator? Enabled_Indicator)
            => this.ExecuteNonQueryAsync("UserDirectories_SetEnabled", ArgFactory.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator));
        
        /// <summary>
        /// Invokes the Users_CreateGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public void Users_CreateGroup(global::System.String? Group_Name)
            => this.ExecuteNonQuery("Users_CreateGroup", ArgFactory.Users_CreateGroup(Group_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_CreateGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public global::System.Threading.Tasks.Task Users_CreateGroupAsync(global::System.String? Group_Name)
            => this.ExecuteNonQueryAsync("Users_CreateGroup", ArgFactory.Users_CreateGroup(Group_Name));
        
        /// <summary>
        /// Invokes the Users_CreateOrUpdateUser database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Display_Name"></param>
        /// <param name="Email_Address"></param>
        /// <param name="Groups_Xml"></param>
        public void Users_CreateOrUpdateUser(global::System.String? User_Name, global::System.String? Display_Name, global::System.String? Email_Address, global::System.String? Groups_Xml)
            => this.ExecuteNonQuery("Users_CreateOrUpdateUser", ArgFactory.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml));
        
        /// <summary>
        /// Asynchronously invokes the Users_CreateOrUpdateUser database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Display_Name"></param>
        /// <param name="Email_Address"></param>
        /// <param name="Groups_Xml"></param>
        public global::System.Threading.Tasks.Task Users_CreateOrUpdateUserAsync(global::System.String? User_Name, global::System.String? Display_Name, global::System.String? Email_Address, global::System.String? Groups_Xml)
            => this.ExecuteNonQueryAsync("Users_CreateOrUpdateUser", ArgFactory.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml));
        
        /// <summary>
        /// Invokes the Users_DeleteGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public void Users_DeleteGroup(global::System.String? Group_Name)
            => this.ExecuteNonQuery("Users_DeleteGroup", ArgFactory.Users_DeleteGroup(Group_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_DeleteGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public global::System.Threading.Tasks.Task Users_DeleteGroupAsync(global::System.String? Group_Name)
            => this.ExecuteNonQueryAsync("Users_DeleteGroup", ArgFactory.Users_DeleteGroup(Group_Name));
        
        /// <summary>
        /// Invokes the Users_DeleteUser database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public void Users_DeleteUser(global::System.String? User_Name)
            => this.ExecuteNonQuery("Users_DeleteUser", ArgFactory.Users_DeleteUser(User_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_DeleteUser database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Threading.Tasks.Task Users_DeleteUserAsync(global::System.String? User_Name)
            => this.ExecuteNonQueryAsync("Users_DeleteUser", ArgFactory.Users_DeleteUser(User_Name));
        
        /// <summary>
        /// Invokes the Users_GetGroups database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Groups> Users_GetGroups()
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Groups>("Users_GetGroups", ArgFactory.Users_GetGroups());
        
        /// <summary>
        /// Asynchronously invokes the Users_GetGroups database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Groups>> Users_GetGroupsAsync()
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Groups>("Users_GetGroups", ArgFactory.Users_GetGroups());
        
        /// <summary>
        /// Invokes the Users_GetUserGroups database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.UserGroups> Users_GetUserGroups(global::System.String? User_Name = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.UserGroups>("Users_GetUserGroups", ArgFactory.Users_GetUserGroups(User_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_GetUserGroups database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.UserGroups>> Users_GetUserGroupsAsync(global::System.String? User_Name = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.UserGroups>("Users_GetUserGroups", ArgFactory.Users_GetUserGroups(User_Name));
        
        /// <summary>
        /// Invokes the Users_GetUsers database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Users> Users_GetUsers(global::System.String? User_Name = null)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Users>("Users_GetUsers", ArgFactory.Users_GetUsers(User_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_GetUsers database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Users>> Users_GetUsersAsync(global::System.String? User_Name = null)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Users>("Users_GetUsers", ArgFactory.Users_GetUsers(User_Name));
        
        /// <summary>
        /// Invokes the Users_GetUsersInGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Users> Users_GetUsersInGroup(global::System.String? Group_Name)
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Users>("Users_GetUsersInGroup", ArgFactory.Users_GetUsersInGroup(Group_Name));
        
        /// <summary>
        /// Asynchronously invokes the Users_GetUsersInGroup database stored procedure.
        /// </summary>
        /// <param name="Group_Name"></param>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Users>> Users_GetUsersInGroupAsync(global::System.String? Group_Name)
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Users>("Users_GetUsersInGroup", ArgFactory.Users_GetUsersInGroup(Group_Name));
        
        /// <summary>
        /// Invokes the Users_SetPassword database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Password_Bytes"></param>
        /// <param name="Salt_Bytes"></param>
        public void Users_SetPassword(global::System.String? User_Name, global::System.Byte[]? Password_Bytes, global::System.Byte[]? Salt_Bytes)
            => this.ExecuteNonQuery("Users_SetPassword", ArgFactory.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes));
        
        /// <summary>
        /// Asynchronously invokes the Users_SetPassword database stored procedure.
        /// </summary>
        /// <param name="User_Name"></param>
        /// <param name="Password_Bytes"></param>
        /// <param name="Salt_Bytes"></param>
        public global::System.Threading.Tasks.Task Users_SetPasswordAsync(global::System.String? User_Name, global::System.Byte[]? Password_Bytes, global::System.Byte[]? Salt_Bytes)
            => this.ExecuteNonQueryAsync("Users_SetPassword", ArgFactory.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes));
        
        /// <summary>
        /// Invokes the Variables_CreateOrUpdateVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Name"></param>
        /// <param name="ValueType_Code"></param>
        /// <param name="Variable_Value"></param>
        /// <param name="Feed_Id"></param>
        /// <param name="Sensitive_Indicator"></param>
        /// <param name="EvaluateVariables_Indicator"></param>
        /// <param name="Variable_Id"></param>
        public global::System.Int32? Variables_CreateOrUpdateVariable(global::System.String? Variable_Name, global::System.String? ValueType_Code, global::Privobex.Data.VarBinaryInput Variable_Value, global::System.Int32? Feed_Id = default, global::Privobex.Data.YNIndicator? Sensitive_Indicator = default, global::Privobex.Data.YNIndicator? EvaluateVariables_Indicator = default, global::System.Int32? Variable_Id = default)
            => this.ExecuteScalar<global::System.Int32?>("Variables_CreateOrUpdateVariable", ArgFactory.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Feed_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id), 6);
        
        /// <summary>
        /// Asynchronously invokes the Variables_CreateOrUpdateVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Name"></param>
        /// <param name="ValueType_Code"></param>
        /// <param name="Variable_Value"></param>
        /// <param name="Feed_Id"></param>
        /// <param name="Sensitive_Indicator"></param>
        /// <param name="EvaluateVariables_Indicator"></param>
        /// <param name="Variable_Id"></param>
        public global::System.Threading.Tasks.Task<global::System.Int32?> Variables_CreateOrUpdateVariableAsync(global::System.String? Variable_Name, global::System.String? ValueType_Code, global::Privobex.Data.VarBinaryInput Variable_Value, global::System.Int32? Feed_Id = default, global::Privobex.Data.YNIndicator? Sensitive_Indicator = default, global::Privobex.Data.YNIndicator? EvaluateVariables_Indicator = default, global::System.Int32? Variable_Id = default)
            => this.ExecuteScalarAsync<global::System.Int32?>("Variables_CreateOrUpdateVariable", ArgFactory.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Feed_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id), 6);
        
        /// <summary>
        /// Invokes the Variables_DeleteVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Id"></param>
        public void Variables_DeleteVariable(global::System.Int32? Variable_Id)
            => this.ExecuteNonQuery("Variables_DeleteVariable", ArgFactory.Variables_DeleteVariable(Variable_Id));
        
        /// <summary>
        /// Asynchronously invokes the Variables_DeleteVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Id"></param>
        public global::System.Threading.Tasks.Task Variables_DeleteVariableAsync(global::System.Int32? Variable_Id)
            => this.ExecuteNonQueryAsync("Variables_DeleteVariable", ArgFactory.Variables_DeleteVariable(Variable_Id));
        
        /// <summary>
        /// Invokes the Variables_GetVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Id"></param>
        public global::Privobex.AlreFen.Data.Tables.Variables Variables_GetVariable(global::System.Int32? Variable_Id)
            => this.ExecuteRow<global::Privobex.AlreFen.Data.Tables.Variables>("Variables_GetVariable", ArgFactory.Variables_GetVariable(Variable_Id));
        
        /// <summary>
        /// Asynchronously invokes the Variables_GetVariable database stored procedure.
        /// </summary>
        /// <param name="Variable_Id"></param>
        public global::System.Threading.Tasks.Task<global::Privobex.AlreFen.Data.Tables.Variables> Variables_GetVariableAsync(global::System.Int32? Variable_Id)
            => this.ExecuteRowAsync<global::Privobex.AlreFen.Data.Tables.Variables>("Variables_GetVariable", ArgFactory.Variables_GetVariable(Variable_Id));
        
        /// <summary>
        /// Invokes the Variables_GetVariables database stored procedure.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Privobex.AlreFen.Data.Tables.Variables> Variables_GetVariables()
            => this.EnumerateTable<global::Privobex.AlreFen.Data.Tables.Variables>("Variables_GetVariables", ArgFactory.Variables_GetVariables());
        
        /// <summary>
        /// Asynchronously invokes the Variables_GetVariables database stored procedure.
        /// </summary>
        public global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Privobex.AlreFen.Data.Tables.Variables>> Variables_GetVariablesAsync()
            => this.ExecuteTableAsync<global::Privobex.AlreFen.Data.Tables.Variables>("Variables_GetVariables", ArgFactory.Variables_GetVariables());

        /// <summary>
        /// Gets the default database context.
        /// </summary>
        public static global::Privobex.AlreFen.Data.DB.Context Default { get; } = new global::Privobex.AlreFen.Data.DB.Context(false);
    }
}
