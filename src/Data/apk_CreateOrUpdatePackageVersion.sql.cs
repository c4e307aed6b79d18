/*
 * Builds the three input arguments for Apk_CreateOrUpdatePackageVersion: feed id, package version
 * id and a checksum.
 */
#pragma warning disable 1591

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Checksum_Bytes is Binary with size 64, the same size as the SHA512Hash_Bytes
                /// slot of Assets_CreateOrUpdateItem. Unlike that method, no argument here is
                /// InputOutput, so PackageVersion_Id is only sent in.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Apk_CreateOrUpdatePackageVersion(System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, byte[] Checksum_Bytes)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, PackageVersion_Id),
                        new Privobex.Data.GenericDbParameter("@Checksum_Bytes", System.Data.DbType.Binary, 64, System.Data.ParameterDirection.Input, Checksum_Bytes)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
