// A small client for the org.freedesktop.secrets (Secret Service) D-Bus API over Tmds.DBus, with
// the members LinuxCredentialStorage calls. Items are stored in the default collection, found by
// the attributes "application" and "key", and their secrets travel with the "plain" algorithm.
using Tmds.DBus;

[DBusInterface("org.freedesktop.Secret.Service")]
public interface ISecretService : IDBusObject
{
    Task<(object output, ObjectPath result)> OpenSessionAsync(string algorithm, object input);
    Task<(ObjectPath[] unlocked, ObjectPath[] locked)> SearchItemsAsync(IDictionary<string, string> attributes);
    Task<(ObjectPath[] unlocked, ObjectPath prompt)> UnlockAsync(ObjectPath[] objects);
}

[DBusInterface("org.freedesktop.Secret.Collection")]
public interface ISecretCollection : IDBusObject
{
    Task<(ObjectPath item, ObjectPath prompt)> CreateItemAsync(IDictionary<string, object> properties, (ObjectPath session, byte[] parameters, byte[] value, string contentType) secret, bool replace);
}

[DBusInterface("org.freedesktop.Secret.Item")]
public interface ISecretItem : IDBusObject
{
    Task<(ObjectPath session, byte[] parameters, byte[] value, string contentType)> GetSecretAsync(ObjectPath session);
    Task<ObjectPath> DeleteAsync();
}

public class FreeDesktopSecretsClient
{
    private const string service_name = "org.freedesktop.secrets";
    private static readonly ObjectPath service_path = new("/org/freedesktop/secrets");
    private static readonly ObjectPath default_collection = new("/org/freedesktop/secrets/aliases/default");

    private readonly Connection connection;
    private ISecretService service;
    private ObjectPath session;
    private string application;

    private FreeDesktopSecretsClient(Connection connection)
    {
        this.connection = connection;
    }

    public static FreeDesktopSecretsClient FromSession() => new(new Connection(Address.Session ?? throw new InvalidOperationException("No D-Bus session bus.")));

    public async Task ConnectAsync(string applicationName)
    {
        application = applicationName;
        await connection.ConnectAsync();
        service = connection.CreateProxy<ISecretService>(service_name, service_path);
        (_, session) = await service.OpenSessionAsync("plain", "");
    }

    private Dictionary<string, string> attributesFor(string key) => new() { ["application"] = application, ["key"] = key };

    public async Task CreateItemAsync(string key, byte[] secret, bool replace)
    {
        var collection = connection.CreateProxy<ISecretCollection>(service_name, default_collection);
        var properties = new Dictionary<string, object>
        {
            ["org.freedesktop.Secret.Item.Label"] = $"{application} {key}",
            ["org.freedesktop.Secret.Item.Attributes"] = attributesFor(key),
        };
        await collection.CreateItemAsync(properties, (session, Array.Empty<byte>(), secret, "application/octet-stream"), replace);
    }

    private async Task<ObjectPath?> findItemAsync(string key)
    {
        var (unlocked, locked) = await service.SearchItemsAsync(attributesFor(key));
        if (unlocked.Length > 0)
            return unlocked[0];
        if (locked.Length == 0)
            return null;

        // The returned prompt path is dropped, unlike the Secret Service API, which expects that
        // prompt to be run. Locked items that need a user prompt therefore come back as not found
        // here.
        var (nowUnlocked, _) = await service.UnlockAsync(locked);
        return nowUnlocked.Length > 0 ? nowUnlocked[0] : null;
    }

    public async Task<byte[]> GetItemAsync(string key)
    {
        var path = await findItemAsync(key);
        if (path is null)
            return null;

        var item = connection.CreateProxy<ISecretItem>(service_name, path.Value);
        return (await item.GetSecretAsync(session)).value;
    }

    public async Task DeleteItemAsync(string key)
    {
        var path = await findItemAsync(key);
        if (path is not null)
            await connection.CreateProxy<ISecretItem>(service_name, path.Value).DeleteAsync();
    }
}
