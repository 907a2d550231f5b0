/*
 * Tests SiteThemeEditor against the backend API. The first test covers saving theme variables:
 * creating a theme, updating it, and resetting. The second covers custom CSS upload at tier 2. The
 * last two cover exporting a theme pack and importing packs, including the sanitiser and asset
 * reports. Each test reads the stored theme back through Api after acting in the UI.
 */
using System.IO.Compression;
using MelnoLia.SiteBuilder.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace MelnoLia.SiteBuilder.Tests;

public class ThemeEditorTests : BackendTestContext
{
    [Fact]
    public async Task Save_creates_the_theme_then_updates_it()
    {
        var siteId = CreateSite();
        // A new site comes with a theme, so it is deleted first to make the first save a create.
        await Api.DeleteSiteThemeAsync((await Api.GetSiteThemeAsync(siteId)).Id);
        var saves = 0;
        var cut = Render<SiteThemeEditor>(p => p.Add(c => c.SiteId, siteId).Add(c => c.OnSaved, () => saves++));

        // With no TenantTier given, the CSS tab is hidden.
        Assert.Empty(cut.FindAll("[data-testid=tab-css]"));
        // Choosing a preset loads its variables, so the first save stores the light-clean theme
        // code and its accent colour.
        cut.Find("[data-preset=light-clean]").Click();
        cut.Find("[data-testid=ste-save-vars]").Click();
        var created = await Api.GetSiteThemeAsync(siteId);
        Assert.Equal("light-clean", created.ThemeCode);
        Assert.Contains("\"--ss-accent-500\":\"#2563eb\"", created.ThemeVariablesJson);

        // The colour input at index 3 edits --ss-accent-500. Changing it drops the preset's active
        // mark but keeps the theme code.
        cut.FindAll("input[type=color]")[3].Input("#ff0000");
        Assert.DoesNotContain("active", cut.Find("[data-preset=light-clean]").ClassName);
        cut.Find("[data-testid=ste-save-vars]").Click();
        var updated = await Api.GetSiteThemeAsync(siteId);
        // The same Id proves the second save updated the theme created by the first.
        Assert.Equal((created.Id, "light-clean"), (updated.Id, updated.ThemeCode));
        Assert.Contains("\"--ss-accent-500\":\"#ff0000\"", updated.ThemeVariablesJson);
        Assert.Equal("Theme saved.", cut.Find("[data-testid=ste-save-msg]").TextContent);
        // OnSaved fires once per save, so twice here.
        Assert.Equal(2, saves);

        // Reset sets the accent input to #00BBFF, which is neither the saved #ff0000 nor the
        // preset's #2563eb.
        cut.Find("[data-testid=ste-reset]").Click();
        Assert.Equal("#00BBFF", cut.FindAll("input[type=color]")[3].GetAttribute("value"));
    }

    [Fact]
    public async Task Tier_two_uploads_sanitised_css()
    {
        var siteId = CreateSite();
        // Tier 2 shows the CSS tab.
        var cut = Render<SiteThemeEditor>(p => p.Add(c => c.SiteId, siteId).Add(c => c.TenantTier, 2));
        cut.Find("[data-testid=tab-css]").Click();
        // The Browse input lies over the whole drop zone, so a dropped file lands on it.
        Assert.StartsWith("position:absolute; inset:0;", cut.Find("[data-testid=css-file-input]").GetAttribute("style"));

        // A file without the .css extension is rejected before any upload.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("x", "notes.txt"));
        Assert.Equal("Only .css files are accepted.", cut.Find("[data-testid=ste-upload-msg]").TextContent);

        // The chosen file's name appears in the drop zone, and nothing is uploaded until the
        // upload button is clicked.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(
            "@import url(https://evil.example/x.css);\nbody { color: red; }", "site.css"));
        Assert.Equal("site.css", cut.Find(".ste-dz-file").TextContent);
        cut.Find("[data-testid=ste-upload-btn]").Click();

        // The sanitiser lists the @import line it removed. The stored CSS is then marked verified,
        // and the first 12 characters of its hash are shown.
        Assert.Equal("@import url(https://evil.example/x.css);", cut.Find("[data-testid=sanitiser-warnings] li").TextContent);
        var theme = await Api.GetSiteThemeAsync(siteId);
        Assert.True(theme.CustomCssVerified);
        Assert.Contains(theme.CustomCssHash![..12], cut.Find("[data-testid=existing-css-info]").TextContent);
    }

    [Fact]
    public async Task Exported_pack_imports_back_and_a_bad_file_fails()
    {
        var siteId = CreateSite();
        // Custom CSS is uploaded before rendering so the exported pack contains it.
        await Api.UploadCustomCssAsync((await Api.GetSiteThemeAsync(siteId)).Id,
            new MemoryStream("a { background: url(//cdn.example/a.png); color: blue; }"u8.ToArray()));
        var cut = Render<SiteThemeEditor>(p => p.Add(c => c.SiteId, siteId));

        cut.Find("[data-testid=ste-export-pack]").Click();
        // The export is handed to the JS downloadBytes call. Its first argument is the file name,
        // the theme code plus .silvertheme, and its third is the pack's bytes.
        var download = JSInterop.Invocations["downloadBytes"].Single();
        Assert.Equal("dark-professional.silvertheme", download.Arguments[0]);
        var pack = (byte[])download.Arguments[2]!;

        var other = CreateSite(handle: "other");
        var target = Render<SiteThemeEditor>(p => p.Add(c => c.SiteId, other));
        // The target site is moved to light-clean first, so the import visibly changes its theme
        // code.
        await Api.UpdateSiteThemeAsync((await Api.GetSiteThemeAsync(other)).Id, new("light-clean", "{}"));
        target.FindComponents<InputFile>().Single().UploadFiles(InputFileContent.CreateFromBinary(pack, "dark.silvertheme"));
        // Only the last line of the summary is compared. The pack brings no assets, and its custom
        // CSS is applied.
        Assert.Equal("Imported 'dark-professional' — 0 new asset(s), 0 reused, custom CSS applied.",
            target.Find("[data-testid=pack-import-summary]").TextContent.Trim().Split('\n')[^1].Trim());
        Assert.Equal("dark-professional", (await Api.GetSiteThemeAsync(other)).ThemeCode);

        // A file that is not a zip fails with a message starting Import failed.
        target.FindComponents<InputFile>().Single().UploadFiles(InputFileContent.CreateFromText("not a zip", "bad.silvertheme"));
        Assert.StartsWith("Import failed: ", target.Find("[data-testid=ste-pack-msg]").TextContent);
    }

    [Fact]
    public void Import_shows_stripped_css_warnings_and_asset_counts()
    {
        using var buffer = new MemoryStream();
        // Builds a pack by hand: a manifest, custom CSS with two constructs the sanitiser strips,
        // one asset and one file that does not belong in a pack.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            void Add(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
            Add("theme.json", "{\"schema\":1,\"name\":\"Mine\",\"themeCode\":\"mine\",\"tier\":\"2\",\"variables\":{},\"hasCustomCss\":true,\"assets\":[]}");
            Add("custom.css", "@import 'x.css'; h1 { width: expression(alert(1)); }");
            Add("assets/logo.svg", "<svg/>");
            Add("readme.txt", "hi");
        }
        var cut = Render<SiteThemeEditor>(p => p.Add(c => c.SiteId, CreateSite()));
        void Import() => cut.FindComponents<InputFile>().Single().UploadFiles(InputFileContent.CreateFromBinary(buffer.ToArray(), "mine.silvertheme"));

        // The first import stores the logo as 1 new asset and lists both stripped constructs after
        // a heading line. The stray readme.txt is ignored with a warning.
        Import();
        Assert.Contains("1 new asset(s), 0 reused", cut.Find("[data-testid=pack-import-summary]").TextContent);
        Assert.Equal(["CSS sanitiser stripped:", "@import 'x.css';", "expression(alert(1))"],
            cut.FindAll("[data-testid=pack-violations] li").Select(li => li.TextContent));
        Assert.Equal("Ignored 'readme.txt': not part of a theme pack.", cut.Find("[data-testid=pack-warnings] li").TextContent);
        // Importing the same pack again reuses the stored asset: 0 new, 1 reused.
        Import();
        Assert.Contains("0 new asset(s), 1 reused", cut.Find("[data-testid=pack-import-summary]").TextContent);
    }
}
