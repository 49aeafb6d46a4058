/*
 * Holds two static helpers behind the validation-formula interface: a lookup keyed by a
 * destination table name, and a factory for an empty runtime type. The lookup opens a context and
 * picks a branch by comparing the table name against a fixed list of reading and ticket tables.
 * The factory uses Reflection.Emit to create a fresh in-memory assembly, module and public type,
 * ready for members to be added.
 */
using Microsoft.CSharp;
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace TordeLio.OBTARO.DAL.Impls
{
    using DAL.Interfaces;
    using Model;
    using Model.Model;
    using TordeLio.OBTARO.DataEntities;

    public class ValidationFormulaDAL : IValidationFormulaManagementDAL
    {


        public static Object GetEntityAttriuteQuery(string DestTableName, int DestTablePK, decimal? Value, string ColumnName)
        {


            using (var contextIns = new mainEntities())
            {
                // Names are compared case-insensitively with the invariant culture, so
                // "wellreading" selects the same branch as "WellReading". DestTableName must not
                // be null, since calling Equals on it would throw.
                if (DestTableName.Equals("DigitalMeterGASReading", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The query is filtered by the table's PK column and is only built here, not
                    // run, because nothing enumerates it.
                    var objs = contextIns.DigitalMeterGasReading.Where(x => x.PK == DestTablePK);
                }
                else if (DestTableName.Equals("DigitalMeterOilWaterReading", StringComparison.InvariantCultureIgnoreCase))
                {
                    var objs = contextIns.DigitalMeterOilWaterReading.Where(x => x.PK == DestTablePK);
                }
                else if (DestTableName.Equals("DualPhaseOilWaterTankReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("LACTMeterReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("MeterLACTTicket", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("SinglePhaseOilTankReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("SinglePhaseWaterTankReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("TankRunTicket", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("WaterTicket", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("WellReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
                else if (DestTableName.Equals("WellTestReading", StringComparison.InvariantCultureIgnoreCase))
                {

                }
            }

            return null;
        }


        public static TypeBuilder CreateTypeBuilder(string assemblyName, string moduleName, string typeName)
        {
            // Each call defines a new dynamic assembly, so two calls with the same names still
            // yield two distinct types. Run access keeps the assembly in memory only, with no
            // option to save it.
            TypeBuilder typeBuilder = AssemblyBuilder
                .DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.Run)
                .DefineDynamicModule(moduleName)
                .DefineType(typeName, TypeAttributes.Public);

            // A public parameterless constructor lets the type be created with
            // Activator.CreateInstance once the caller has finished it with CreateType.
            typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
            return typeBuilder;
        }
    }
}
