using System.IO.Compression;
using System.Text.Json.Nodes;

namespace SafetyInspection.Host.Tests;

/// <summary>The job's photos (Photo tab, photo detail, sub-category photo detail) and its signatures.</summary>
public class PhotoTests
{
    const string Inspector = "inspector@harbor.example", InspectorPassword = "Harbor#2024";
    // Home's row of the seed job 1001.
    const string JobRow = "tap Bayview Tower";

    [Fact]
    public void APhotoFromThePickerIsUploadedAndListedAndThePhotoTabNeedsAJob()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd) { MediaFile = Png() };

        var screens = phone.LogIn(Inspector, InspectorPassword, "tap OK", "tap Photo", "tap OK", JobRow, "tap Photo", "tap Gallery", "tap Ok", "tap Save", "wait 5");

        Assert.Contains("Please select an inspection on the Home tab first.", screens.All[8]);
        Assert.Contains("- Photo #1", screens.Last);
        var photo = Assert.Single(Pictures(backEnd, "1001"));
        Assert.StartsWith("/files/", (string)photo["p"]);
    }

    [Fact]
    public void PhotoDetailAssignsDescribesEditsTheImageAndDeletes()
    {
        using var backEnd = new BackEnd();
        Upload(backEnd, "1001", "0", "0");
        var before = (string)Pictures(backEnd, "1001")[0]!["p"];
        var phone = new Phone(backEnd);

        var screens = phone.LogIn(Inspector, InspectorPassword, "tap OK", JobRow, "tap Photo", "tap Photo #1", "type Description = Crane base",
            "tap Category: downbutton", "tap Housekeeping", "tap Sub category: downbutton", "tap Walkways and stairs clear of debris",
            "tap Edit photo", "tap Crop", "tap Ok", "tap Save", "tap Update", "wait 4");

        Assert.Contains("- Photo #1 Crane base", screens.Last);
        var photo = Assert.Single(Pictures(backEnd, "1001"));
        Assert.Equal("Crane base", (string)photo["d"]);
        Assert.Equal("11", (string)photo["s"]);
        Assert.NotEqual(before, (string)photo["p"]);

        phone.Run(JobRow, "tap Photo", "tap Photo #1", "tap Delete photo", "tap Delete photo", "wait 4");

        Assert.Empty(Pictures(backEnd, "1001"));
    }

    [Fact]
    public void SubCategoryPhotoDetailUpdatesTheNarrativeAndDeletes()
    {
        using var backEnd = new BackEnd();
        Upload(backEnd, "1001", "11", "0", "Stair debris");
        var phone = new Phone(backEnd);

        var screens = phone.LogIn(Inspector, InspectorPassword, "tap OK", JobRow, "tap Housekeeping", "tap Walkways and stairs clear of debris",
            "tap Stair debris", "type Photo Narrative = Debris cleared", "tap Update");

        Assert.Contains("- Debris cleared", screens.Last);
        Assert.Equal("Debris cleared", (string)Assert.Single(Pictures(backEnd, "1001"))["d"]);

        phone.Run(JobRow, "tap Housekeeping", "tap Walkways and stairs clear of debris", "tap Debris cleared", "tap Delete", "tap Delete photo");

        Assert.Empty(Pictures(backEnd, "1001"));
    }

    [Fact]
    public void BothSignaturesAreDrawnAndEachSaveSavesItsOwn()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        phone.LogIn(Inspector, InspectorPassword, "tap OK", JobRow, "tap redsignature",
            "tap Inspector signature", "draw X = 10,10 60,40 120,20", "tap Accept", "tap Save signature",
            "tap Site contact signature", "draw X = 10,40 80,10", "tap Accept", "tap Save signature");

        var signatures = Signatures(backEnd);
        Assert.StartsWith("/files/", (string)signatures["siURL"]);
        Assert.StartsWith("/files/", (string)signatures["siURLt"]);
        Assert.NotEqual((string)signatures["siURL"], (string)signatures["siURLt"]);
    }

    [Fact]
    public void ClearingASavedSignatureDeletesIt()
    {
        using var backEnd = new BackEnd();
        Upload(backEnd, "1001", "0", "1");
        var phone = new Phone(backEnd);

        phone.LogIn(Inspector, InspectorPassword, "tap OK", JobRow, "tap greensignature", "tap Inspector signature", "tap Clear", "tap Close");

        Assert.Equal("", (string)Signatures(backEnd)["siURL"]);
    }

    [Fact]
    public void AFreeAccountAtItsPhotoLimitCanAddNoMore()
    {
        using var backEnd = new BackEnd();
        for (var i = 0; i < 5; i++)
            Upload(backEnd, "1003", "0", "0", userId: "102");
        var phone = new Phone(backEnd) { MediaFile = Png() };

        var screens = phone.LogIn("owner@sparrow.example", "Sparrow#2024", "tap Kitchen Remodel", "tap Photo", "tap Gallery", "wait 4");

        Assert.Contains("This inspection has all the photos a free account allows.", screens.All[8]);
        Assert.Equal(5, Pictures(backEnd, "1003").Count);
    }

    static JsonArray Pictures(BackEnd backEnd, string jobId) =>
        Json(backEnd.Post("/loginserv.asmx/getpictures", ("userid", jobId == "1003" ? "102" : "101"), ("uuid", ""), ("jobid", jobId))).AsArray();

    static JsonObject Signatures(BackEnd backEnd) =>
        Json(backEnd.Post("/loginserv.asmx/selectSignature", ("userid", "101"), ("uuid", ""), ("jobid", "1001")))[0]!.AsObject();

    static JsonNode Json(string xml) => JsonNode.Parse(System.Text.RegularExpressions.Regex.Replace(xml, "<.*?>", ""))!;

    /// <summary>A photo (sig 0) or signature (sig 1/2) on the server, sent as the app's fileupload sends it.</summary>
    static void Upload(BackEnd backEnd, string jobId, string subCatId, string sig, string desc = "", string userId = "101")
    {
        var content = new MultipartFormDataContent();
        foreach (var (key, value) in new[] { ("userid", userId), ("jobid", jobId), ("subcatid", subCatId), ("picRecId", "0"), ("desc", desc), ("sig", sig), ("itemInstance", "0") })
            content.Add(new StringContent(value), key);
        content.Add(new ByteArrayContent(File.ReadAllBytes(Png())), "img", "filename.jpg");
        backEnd.Http.PostAsync("/loginserv.asmx/fileupload", content).Result.EnsureSuccessStatusCode();
    }

    /// <summary>A small RGB PNG (40 x 30 unless told, a colour ramp) written with System bytes.</summary>
    internal static string Png(int width = 40, int height = 30)
    {
        var path = Path.Combine(Path.GetTempPath(), $"si-photo-test-{width}x{height}.png");
        if (File.Exists(path)) return path;
        var raw = new MemoryStream();
        for (var y = 0; y < height; y++)
        {
            raw.WriteByte(0);
            for (var x = 0; x < width; x++) raw.Write(new[] { (byte)(x * 6), (byte)(y * 8), (byte)128 });
        }
        var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) raw.WriteTo(z);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian((uint)data.Length));
            png.Write(body);
            png.Write(BigEndian(Crc(body)));
        }
        Chunk("IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        Chunk("IDAT", zipped.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        File.WriteAllBytes(path, png.ToArray());
        return path;
    }

    static byte[] BigEndian(uint value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

    static uint Crc(byte[] bytes)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
        }
        return ~crc;
    }
}
