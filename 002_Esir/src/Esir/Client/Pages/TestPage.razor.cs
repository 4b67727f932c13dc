/*
 * Renders a test page in the blank layout with a print-test button and an import control for Excel
 * files. A hidden InputFile is opened by a MudButton rendered as a label bound to it. When files
 * are chosen, ImportItemsCsv reads the first one into memory and sends it to the API client as a
 * FileChunk under a generated name.
 */
using System;
using Esir.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Esir.Client.Pages
{
    /// <summary>
    /// Test Page razor file class
    /// </summary>
    [Authorize]
    [Layout(typeof(BlankLayout))]
    [Route("/test1")]
    public class TestPage : ComponentBase
    {
        [Inject] private IEsirApiCalls ApiCalls { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Class", "mr-2 mt-2 mb-2");
            builder.AddAttribute(2, "Variant", Variant.Filled);
            builder.AddAttribute(3, "Color", Color.Primary);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClicMe()));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddContent(6, "Print test")));
            builder.CloseComponent();

            builder.AddMarkupContent(7, "\r\n\r\n");
            builder.AddMarkupContent(8, "<div class=\"test-btn\">\r\n    123\r\n</div>\r\n  ");

            // The input is hidden and is reached only through the label-rendered button below, so
            // its id must match that button's for attribute.
            builder.OpenComponent<InputFile>(9);
            builder.AddAttribute(10, "Class", "mr-2 mt-2 mb-2");
            builder.AddAttribute(11, "id", "fileInput");
            builder.AddAttribute(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ImportItemsCsv));
            builder.AddAttribute(13, "hidden", true);
            builder.AddAttribute(14, "multiple", true);
            builder.CloseComponent();

            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenComponent<MudButton>(16);
            builder.AddAttribute(17, "Class", "mr-2 mt-2 mb-2");
            // Rendering as a label makes a click activate the associated file input, which opens
            // the picker.
            builder.AddAttribute(18, "HtmlTag", "label");
            builder.AddAttribute(19, "Variant", Variant.Filled);
            builder.AddAttribute(20, "Color", Color.Primary);
            builder.AddAttribute(21, "StartIcon", Icons.Material.Filled.CloudDownload);
            builder.AddAttribute(22, "for", "fileInput");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(24, "\r\n            Uvoz\r\n        ")));
            builder.CloseComponent();
        }

        private async void ImportItemsCsv(InputFileChangeEventArgs e)
        {

            // Asking for exactly FileCount files keeps GetMultipleFiles from throwing when more
            // than its default maximum are selected.
            var file = e.GetMultipleFiles(e.FileCount)[0];
            // Only the legacy Excel content type reported by the browser is read; any other file
            // goes straight to the re-render and nothing is sent.
            if (file.ContentType == "application/vnd.ms-excel")
            {
                // The whole file is buffered in memory at its reported size; with multiple
                // selected, only the first one is read.
                byte[] buffer = new byte[file.Size];
                string exportWhat = "Export";
                // The upload name ignores the chosen file's name: it is Export-, the current local
                // tick count, then .xls.
                string newFileNameWithoutPath = (exportWhat + "-" + DateTime.Now.Ticks.ToString()) + ".xls";
                // long.MaxValue lifts the read stream's default size limit, which would otherwise
                // throw on larger files.
                using (var stream = file.OpenReadStream(long.MaxValue))
                {
                    int total = 0;
                    // ReadAsync may return fewer bytes than requested, so reading repeats into the
                    // rest of the buffer until it is full or the stream ends.
                    while (total < buffer.Length)
                    {
                        int read = await stream.ReadAsync(buffer.AsMemory(total));
                        if (read == 0)
                        {
                            break;
                        }
                        total += read;
                    }
                }
                FileChunk fileChunk = new FileChunk { Data = buffer, FileNameNoPath = newFileNameWithoutPath };
                try
                {
                    // Only failures are reported; a successful import shows no message.
                    await ApiCalls.ImportExcel(fileChunk);
                }
                catch (Exception ex)
                {
                    Snackbar.Add(ex.Message, Severity.Error);
                }
            }
            // Runs for every selection, accepted or not, and requests the render through the
            // component's dispatcher after the awaited work.
            await InvokeAsync(StateHasChanged);
        }

        private async void ClicMe()
        {
        }
    }
}
