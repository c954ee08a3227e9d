// Stands in for the CRM's own SOAP service: answers the Outlook2CRM.asmx operations that the plug-in's
// ESCRM client sends (SOAP 1.1, document/literal) over https on port 443, for the live host and the
// sandbox host, each its own database seeded from Data/<database>.xml. Notes are stored as files under
// <temp>/crmservice/<database>/.
//   dotnet CRMService.dll --cert server.crt --key server.key
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(builder.Configuration["cert"], builder.Configuration["key"]);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

string store = Path.Combine(Path.GetTempPath(), "crmservice");
Dictionary<string, CrmDatabase> databases = new Dictionary<string, CrmDatabase>(StringComparer.OrdinalIgnoreCase)
{
    ["www.crmservice.example"] = new CrmDatabase("live", store),
    ["sandkasse.crmservice.example"] = new CrmDatabase("sandbox", store),
};

app.MapPost("/integration/Outlook2CRM.asmx", async context =>
{
    if (!databases.TryGetValue(context.Request.Host.Host, out CrmDatabase database))
    {
        context.Response.StatusCode = 404;
        return;
    }

    XDocument request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
    XElement call = request.Root.Element(Soap.Envelope + "Body").Elements().First();
    XElement body;
    try
    {
        body = new XElement(Soap.Ns + (call.Name.LocalName + "Response"), database.Invoke(call));
    }
    catch (SoapFault fault)
    {
        context.Response.StatusCode = 500;
        body = new XElement(Soap.Envelope + "Fault",
            new XElement("faultcode", "soap:Client"),
            new XElement("faultstring", fault.Message));
    }

    context.Response.ContentType = "text/xml; charset=utf-8";
    XDocument response = new XDocument(new XElement(Soap.Envelope + "Envelope",
        new XAttribute(XNamespace.Xmlns + "soap", Soap.Envelope.NamespaceName),
        new XElement(Soap.Envelope + "Body", body)));
    await context.Response.WriteAsync(response.ToString(SaveOptions.DisableFormatting), context.RequestAborted);
});

app.Run();

static class Soap
{
    public static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
    public static readonly XNamespace Ns = "http://crmservice.example/integration/Outlook2CRM";
}

class SoapFault : Exception
{
    public SoapFault(string message) : base(message)
    {
    }
}
