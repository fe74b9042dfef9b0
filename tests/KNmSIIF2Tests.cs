using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmSIIF2BD;
using Xunit;

/// <summary>
/// Drives KNmSIIF2 as the COM client does, against the stand-in server hosted in this process.
/// </summary>
public class KNmSIIF2Tests : IDisposable
{
    /// <summary>
    /// Every test opens and closes a host on this one port, so the tests rely on xUnit running the
    /// tests of one class one after another.
    /// </summary>
    private const int Port = 18731;
    /// <summary>
    /// The message that a call which is not retried after a dropped connection ends with. The tests
    /// match it with EndsWith, so the facade may put text before it.
    /// </summary>
    private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a freshly opened host and a new
    /// facade. Dispose closes only the host.
    /// </summary>
    private ServiceHost host = Open();
    private KNmSIIF2 server = new KNmSIIF2();

    private static ServiceHost Open()
    {
        return KNmSIIF2WCF.Program.Open(Port, "Clientes", "Empleados");
    }

    public void Dispose()
    {
        host.Close();
    }

    private int Login(string password)
    {
        server.Set_Appserver("localhost", Port.ToString());
        object dataOut;
        string error;
        return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
    }

    /// <summary>
    /// Closes the host and opens it again on the same port: the facade's session is gone.
    /// </summary>
    private void DropConnection()
    {
        // Closing the host ends the server-side session. A session on the new host starts out not
        // logged in.
        host.Close();
        // The host reopens on the same port so that the facade can reconnect to the address it
        // already has.
        host = Open();
    }

    /// <summary>
    /// Besides returning the result, this checks that the facade sets the ref parameters to ""
    /// after the call, whatever was passed in.
    /// </summary>
    private object GetRecords(object parameters, out int recsOut)
    {
        object ownerData = null;
        object result = server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        Assert.Equal("", parameters);
        return result;
    }

    [Fact]
    public void SetAppserverAgainSwapsTheChannelWithoutLogin()
    {
        Assert.Equal(0, Login("clave"));
        // A second Set_Appserver opens a new channel and so a new per-session server instance,
        // which has not logged in. The server's fault text therefore comes back as the
        // COMException message.
        server.Set_Appserver("localhost", Port.ToString());
        Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
    }

    [Fact]
    public void LoginReturnsTheServiceResultDataAndErrorText()
    {
        server.Set_Appserver("localhost", Port.ToString());
        object dataOut;
        string error;
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, dataOut);
        Assert.Equal("", error);
        Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Equal("Usuario o clave inválidos", error);
    }

    [Fact]
    public void GetRecordsWrapsASingleValueSendsDBNullAsEmptyAndClearsParams()
    {
        Login("clave");
        int recsOut;
        // The single value 5 reaches the server as a one-element array, so the joined result is
        // "5" and RecsOut, the array length, is 1.
        Assert.Equal("5", GetRecords(5, out recsOut));
        Assert.Equal(1, recsOut);
        // DBNull reaches the server as one empty element: the join gives "" and the length is
        // still 1.
        Assert.Equal("", GetRecords(DBNull.Value, out recsOut));
        Assert.Equal(1, recsOut);
        // An array passes through as it is: "a,b" with a length of 2.
        Assert.Equal("a,b", GetRecords(new object[] { "a", "b" }, out recsOut));
        Assert.Equal(2, recsOut);
    }

    [Fact]
    public void ApplyUpdatesReturnsNullAsDBNull()
    {
        Login("clave");
        int errorCount;
        object ownerData = null;
        Assert.Equal("delta", server.AS_ApplyUpdates("Clientes", "delta", 0, out errorCount, ref ownerData));
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Clientes", null, 0, out errorCount, ref ownerData));
    }

    [Fact]
    public void ProviderRequestsAndExecuteReachTheServer()
    {
        Login("clave");
        object ownerData = null;
        Assert.Equal("Clientes,Empleados", server.AS_GetProviderNames());
        Assert.Equal("Clientes", server.AS_GetParams("Clientes", ref ownerData));
        Assert.Equal("fila", server.AS_RowRequest("Clientes", "fila", 0, ref ownerData));
        Assert.Equal("a,b", server.AS_DataRequest("Clientes", new object[] { "a", "b" }));
        // DBNull sent as data gives "" back from the server's join.
        Assert.Equal("", server.AS_DataRequest("Clientes", DBNull.Value));
        object parameters = "1";
        server.AS_Execute("Clientes", "borrar", ref parameters, ref ownerData);
    }

    [Fact]
    public void UtilityCallsReturnTheServerAnswer()
    {
        Login("clave");
        // The server's clock is the test process's own clock here, so a minute either side is
        // enough.
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        object dataOut;
        Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        string error;
        Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, dataOut);
        Assert.Equal("", error);
        server.ActualizarSalidas("P01");
        server.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "P01" }, dataOut);
        Assert.Equal(2, server.GenerarRMT(new object[] { "a", "b" }));
        server.AsignaEmpresa(new object[] { "E1" });
    }

    [Fact]
    public void ServiceFaultsBecomeCOMExceptionsWithTheFaultText()
    {
        server.Set_Appserver("localhost", Port.ToString());
        object o = null;
        object dataOut;
        string error;
        int count;
        Action[] calls =
        {
            () => server.AS_ApplyUpdates("Clientes", null, 0, out count, ref o),
            () => server.AS_GetRecords("Clientes", -1, out count, 0, "", ref o, ref o),
            () => server.AS_DataRequest("Clientes", DBNull.Value),
            () => server.AS_GetProviderNames(),
            () => server.AS_GetParams("Clientes", ref o),
            () => server.AS_RowRequest("Clientes", "fila", 0, ref o),
            () => server.AS_Execute("Clientes", "borrar", ref o, ref o),
            () => server.Generic(DBNull.Value, out dataOut),
            () => server.BuscarFechaServidor(),
            () => server.ActualizarSalidas("P01"),
            () => server.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out dataOut),
            () => server.GenerarRMT(new object[] { "a" }),
            () => server.AsignaEmpresa(new object[] { "E1" }),
            () => server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error),
        };
        foreach (Action call in calls)
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(call).Message);
    }

    [Fact]
    public void RetriedCallsReconnectAndReplayTheLogin()
    {
        // After the drop, AS_GetRecords reconnects, replays the stored login with clave and then
        // answers "5" as usual.
        Login("clave");
        DropConnection();
        int recsOut;
        Assert.Equal("5", GetRecords(5, out recsOut));
    }

    [Fact]
    public void ARefusedLoginReplayedOnReconnectIsACOMException()
    {
        // Even a refused login is replayed on reconnect. Its error text becomes the COMException,
        // and the call itself never runs.
        Assert.Equal(1, Login(""));
        DropConnection();
        int recsOut;
        Assert.Equal("Usuario o clave inválidos", Assert.Throws<COMException>(() => GetRecords(5, out recsOut)).Message);
    }

    [Fact]
    public void CallsThatAreNotRetriedReportADroppedConnection()
    {
        // Each block logs in again, drops the host and makes one call that is not retried. Every
        // such call throws, and all except AS_Execute are checked for the inactivity text.
        Login("clave");
        DropConnection();
        object dataOut;
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out dataOut)).Message);
        Login("clave");
        DropConnection();
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => server.AS_DataRequest("Clientes", DBNull.Value)).Message);
        Login("clave");
        DropConnection();
        object o = null;
        Assert.Throws<COMException>(() => server.AS_Execute("Clientes", "borrar", ref o, ref o));
        Login("clave");
        DropConnection();
        string error;
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "delete from t" }, out dataOut, out error)).Message);
        Login("clave");
        DropConnection();
        int errorCount;
        Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Clientes", "delta", 0, out errorCount, ref o)).Message);
        Login("clave");
        DropConnection();
        // A login made after the drop does not throw. It returns 1 with a non-empty error instead.
        Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void DisposeClosesTheChannelEvenAfterADroppedConnection()
    {
        Login("clave");
        // After Dispose the facade has no working channel, so the next call throws.
        server.Dispose();
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        Login("clave");
        DropConnection();
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        // The test fails if Dispose throws on the channel left broken by the dropped host.
        server.Dispose();
    }
}
