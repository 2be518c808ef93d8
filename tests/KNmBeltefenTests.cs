/*
 * Exercises KNmBeltefen end to end. Each test builds a Servidor on port 0, starts it and points
 * the client at the port it actually bound, and Dispose stops that server again. xUnit creates a
 * new instance of the class for every test, so each test gets its own in-memory SQLite database
 * loaded from datos.sql, and one test's writes are never seen by another. Most tests call Entrar
 * first, because the server refuses every operation except ProgramLogin on a connection with no
 * user. Sql and Registros wrap EjecutarSQL and AS_GetRecords, and Lento makes the server answer
 * after the client's operation timeout.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmBeltefenBD.Tests
{
    /// <summary>
    /// Each test plays the COM client against its own stand-in application server on a free
    /// loopback port.
    /// </summary>
    public class KNmBeltefenTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets Iniciar bind any free loopback port and store it in Puerto, so tests never
        /// compete for a fixed port.
        /// </summary>
        private readonly Servidor servidor = new Servidor(0);
        private readonly KNmBeltefen cliente = new KNmBeltefen();

        public KNmBeltefenTests()
        {
            servidor.Iniciar();
            // Puerto is read only after Iniciar, because by then it holds the bound port instead
            // of 0.
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
        }

        public void Dispose()
        {
            servidor.Detener();
        }

        private void Entrar()
        {
            // ADMIN with password secreto is the login these tests use; any result other than 0
            // fails the test here.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "secreto" }, out _, out _));
        }

        private object[] Sql(string sql, params object[] parametros)
        {
            // EjecutarSQL takes the statement first and its parameters after it, and Servicio
            // binds those parameters in order as @p1, @p2 and so on. For example, Sql("... = @p1",
            // 1) sends { sql, 1 }.
            object[] entrada = new object[parametros.Length + 1];
            entrada[0] = sql;
            parametros.CopyTo(entrada, 1);
            Assert.Equal(0, cliente.EjecutarSQL(entrada, out object filas, out _));
            return (object[])filas;
        }

        /// <summary>Has the server's replies come after the client's operation timeout.</summary>
        private void Lento()
        {
            ((IContextChannel)typeof(KNmBeltefen).GetField("appServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // A two-second server delay against a one-second client timeout makes every following
            // call time out until Demora is set back.
            servidor.Demora = TimeSpan.FromSeconds(2);
        }

        private object[] Registros(string proveedor)
        {
            object parametros = DBNull.Value, dueno = null;
            // A null CommandText makes Servicio select the whole provider table, and Count -1
            // keeps every row.
            return (object[])cliente.AS_GetRecords(proveedor, -1, out _, 0, null, ref parametros, ref dueno);
        }

        [Fact]
        public void ProgramLogin_da_0_y_los_datos_del_usuario_o_1_y_el_motivo()
        {
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "secreto" }, out object datos, out _));
            // These are the user's CODIGO, TIPO and EMPRESA, in the order Servicio selects them.
            Assert.Equal(new object[] { "ADMIN", "A", "001" }, (object[])datos);

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "otra" }, out _, out string error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Lee_por_un_proveedor()
        {
            Entrar();
            object dueno = null, parametros = DBNull.Value;

            // Every table in the database counts as a provider; the names come sorted and joined
            // by commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,RMT,USUARIOS", cliente.AS_GetProviderNames());
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "CARGO" }, (object[])cliente.AS_GetParams("EMPLEADOS", ref dueno));

            // Count 2 keeps only the first two rows, and RecsOut reports how many came back.
            object[] filas = (object[])cliente.AS_GetRecords("EMPLEADOS", 2, out int cuantos, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, cuantos);
            // SQLite hands integers back as long, so the key is compared as 2L.
            Assert.Equal(new object[] { 2L, "Luis Perez", "Contador" }, (object[])filas[1]);
            // The test expects the DBNull passed in as Params to come back as an empty string.
            Assert.Equal("", parametros);

            // AS_RowRequest matches the first column, CODIGO, against 3, and the NULL in CARGO
            // arrives as null.
            Assert.Equal(new object[] { 3L, "Marta Ruiz", null }, (object[])cliente.AS_RowRequest("EMPLEADOS", 3, 0, ref dueno));
            // This counts the rows whose CODIGO is 2, which gives 1.
            Assert.Equal(1L, cliente.AS_DataRequest("EMPLEADOS", new object[] { 2 }));
            // DBNull is expected to count all three rows, which is the branch Servicio takes when
            // Data[0] is an empty string.
            Assert.Equal(3L, cliente.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void Escribe_por_un_proveedor()
        {
            Entrar();
            object dueno = null, parametros = new object[] { "Gerente", 1 };

            object delta = new object[] { new object[] { 4, "Rosa Diaz", "Auxiliar" } };
            // Servicio returns null when no row failed, and the test expects that to arrive as
            // DBNull. MaxErrors 0 would stop the batch at the row after its first error.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("EMPLEADOS", delta, 0, out int errores, ref dueno));
            Assert.Equal(0, errores);

            // Params is bound as @p1 = Gerente and @p2 = 1.
            cliente.AS_Execute("EMPLEADOS", "update EMPLEADOS set CARGO = @p1 where CODIGO = @p2", ref parametros, ref dueno);

            object[] filas = Registros("EMPLEADOS");
            Assert.Equal(new object[] { 1L, "Ana Gomez", "Gerente" }, (object[])filas[0]);
            // The fourth row is the one the delta inserted.
            Assert.Equal(new object[] { 4L, "Rosa Diaz", "Auxiliar" }, (object[])filas[3]);

            Lento();
            // With the reply arriving late, the same call is expected to fail with COMException.
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("EMPLEADOS", delta, 0, out _, ref dueno));
        }

        [Fact]
        public void Ejecuta_SQL()
        {
            Entrar();

            Assert.Equal(new object[] { "Ana Gomez" }, (object[])Sql("select NOMBRE from EMPLEADOS where CODIGO = @p1", 1)[0]);

            // A failing statement gives 1 and SQLite's message in error, not an exception.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from NADA" }, out _, out string error));
            Assert.Contains("no such table: NADA", error);

            // Generic returns how many rows came back. CODIGO > 1 leaves codes 2 and 3, so the
            // count is 2 and the second row is { 3L }.
            Assert.Equal(2, cliente.Generic(new object[] { "select CODIGO from EMPLEADOS where CODIGO > @p1", 1 }, out object filas));
            Assert.Equal(new object[] { 3L }, (object[])((object[])filas)[1]);

            // A statement whose reply times out has run, so it is reported and not run again.
            Lento();
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "insert into RMT (DATOS) values ('x')" }, out _, out _));
            // Demora goes back to zero so the check below gets its reply in time; the one-second
            // client timeout stays.
            servidor.Demora = TimeSpan.Zero;
            Assert.Equal(new object[] { 1L }, (object[])Sql("select count(*) from RMT where DATOS = 'x'")[0]);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_fecha_del_servidor()
        {
            Entrar();
            // Client and server read the same machine's clock, so the test allows a one-minute
            // margin.
            Assert.True(Math.Abs((cliente.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void Da_las_rutas_de_los_programas_y_cuenta_sus_salidas()
        {
            Entrar();

            cliente.BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "-e 001", "A", "ADMIN", out object rutas);
            // Each code gives its RUTA, then a space, then the parameters. OTRO has no row in
            // PROGRAMAS, so it gives null.
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe -e 001", null }, (object[])rutas);

            cliente.ActualizarSalidas("PERSONAL");
            // One call of ActualizarSalidas adds 1 to SALIDAS, and the test expects 4 afterwards.
            Assert.Equal(new object[] { 4L }, (object[])Sql("select SALIDAS from PROGRAMAS where CODIGO = 'PERSONAL'")[0]);
        }

        [Fact]
        public void AsignaEmpresa_asigna_la_empresa_al_usuario()
        {
            Entrar();
            cliente.AsignaEmpresa(new object[] { "007" });
            // AsignaEmpresa changes the row of the user who logged in on this connection, here
            // ADMIN.
            Assert.Equal(new object[] { "007" }, (object[])Sql("select EMPRESA from USUARIOS where CODIGO = 'ADMIN'")[0]);
        }

        [Fact]
        public void GenerarRMT_guarda_los_datos_y_da_su_numero()
        {
            Entrar();
            // GenerarRMT returns the ID produced by the insert, and the test expects 3.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "2026", "03", "001" }));
            // The input items are stored joined with |.
            Assert.Equal(new object[] { "2026|03|001" }, (object[])Sql("select DATOS from RMT where ID = 3")[0]);
        }

        [Fact]
        public void Un_error_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            Entrar();
            // Servicio refuses a table with no columns by throwing an ArgumentException. That
            // message travels as the fault reason and becomes the COMException's message.
            COMException ex = Assert.Throws<COMException>(() => Registros("NADA"));
            Assert.Equal("Proveedor desconocido: NADA", ex.Message);
        }

        [Fact]
        public void Tras_una_conexion_caida_AS_GetRecords_entra_de_nuevo_y_AS_Execute_falla()
        {
            Entrar();
            servidor.Detener();
            // Iniciar listens again on the port taken the first time, because Puerto now holds it,
            // so the client's address stays valid. The new connection's Servicio starts with no
            // user.
            servidor.Iniciar();
            // Getting all three rows here means the client logged in again on the new connection
            // before reading.
            Assert.Equal(3, Registros("EMPLEADOS").Length);

            servidor.Detener();
            servidor.Iniciar();
            object parametros = DBNull.Value, dueno = null;
            Assert.Throws<COMException>(() => cliente.AS_Execute("EMPLEADOS", "delete from EMPLEADOS", ref parametros, ref dueno));
        }

        [Fact]
        public void ProgramLogin_sin_servidor_da_1_y_el_mensaje()
        {
            servidor.Detener();
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "secreto" }, out object datos, out string error));
            // With no server running, the test expects datos to hold 0 and error to hold some
            // message.
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Tras_Dispose_una_llamada_lanza_COMException()
        {
            Entrar();
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
