/*
 * Backs the authorized items page. It loads the item list from the API into esirItems when the
 * page initializes, filters it by the search text, and offers add, edit, delete, delete-all, CSV
 * import and CSV export actions. Each changing action goes through a MudBlazor dialog or a file
 * input and calls IEsirApiCalls. It then calls Refresh to reload the whole list, so results appear
 * only after the reload. Refresh is the only place that assigns esirItems, and every API call is
 * wrapped so that failures appear as error snackbars instead of propagating.
 */
using Esir.Api;
using Esir.Client.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections;
using System.Net.Http.Json;

namespace Esir.Client.Pages
{
    [Authorize]
    [Route("/items")]
    public partial class EsirItems
    {
        [Inject]
        private ISnackbar Snackbar { get; set; }
        [Inject]
        private IEsirApiCalls ApiCalls { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        /// <summary>
        /// Current search text. An empty or whitespace value lets every item pass the filter.
        /// </summary>
        private string searchItem = string.Empty;
        /// <summary>
        /// Item last chosen through Select. It starts as an empty grid item rather than null.
        /// </summary>
        private EsirItemGrid esirItem = new EsirItemGrid();
        /// <summary>
        /// Text template holding first_item, last_item and all_items placeholders.
        /// </summary>
        private string infoFormat = "{first_item}-{last_item} od {all_items}";
        /// <summary>
        /// True while ImportItemsCsv runs. It is reset at the end whether the import succeeded,
        /// failed or the file was rejected.
        /// </summary>
        private bool IsUploading = false;
        
        private IList<IBrowserFile> files = new List<IBrowserFile>();

        /// <summary>
        /// Predicate that reads searchItem on each call, so filtering follows the current search
        /// text.
        /// </summary>
        private bool SearchItems(EsirItemGrid element) => FilterFunc(element, searchItem);
        /// <summary>
        /// Matches a case-insensitive substring of Name or Code. For example, the search "ab"
        /// matches an item named "Tablet" even if its Code is "X1".
        /// </summary>
        private bool FilterFunc(EsirItemGrid element, string searchString)

        {
            if (string.IsNullOrWhiteSpace(searchString))

                return true;

            if (element.Name.Contains(searchString,StringComparison.OrdinalIgnoreCase))

                return true;

            if (element.Code.Contains(searchString, StringComparison.OrdinalIgnoreCase))

                return true;
           
            return false;
        }

        private void Select(EsirItemGrid item)
        {
            esirItem = item;
        }
        /// <summary>
        /// Only a confirmed dialog reaches the API. If the API call fails, Refresh is skipped, the
        /// list stays as it was and the error is shown.
        /// </summary>
        private async Task DeleteAll()
        {
            var parameters = new DialogParameters();
            parameters.Add("ContentText", "Da li ste sigurni da zelite da obrišete sve  artikle?");
            parameters.Add("ButtonText", "Obriši");
            parameters.Add("Color", Color.Error);

            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
            var result = await DialogService.Show<DialogComponent>("Brisanje svih artikala", parameters, options).Result;
            if (!result.Canceled)
            {
                try
                {
                    await ApiCalls.DeleteAllItems();
                    await Refresh();
                    // InvokeAsync queues the redraw on the renderer's context after the awaited
                    // calls.
                    await InvokeAsync(() => StateHasChanged());
                }
                catch (Exception exc)
                {
                    Snackbar.Add(exc.Message, Severity.Error);
                }
            }
        }

        /// <summary>
        /// Item list shown by the page. It is null until the first Refresh succeeds.
        /// </summary>
        protected List<EsirItemGrid> esirItems;
        protected override async Task OnInitializedAsync()
        {
            await Refresh();
        }

        /// <summary>
        /// Reads the chosen file fully into memory, sends it to the API as one FileChunk, then
        /// reloads the list.
        /// </summary>
        async void ImportItemsCsv(InputFileChangeEventArgs e)
        {
            IsUploading = true;
            // The input allows several files; only the first is read.
            var file = e.GetMultipleFiles(e.FileCount)[0];
            var contentType = file.ContentType;
            // Only an exact text/csv content type is accepted. Any other type shows an error and
            // nothing is uploaded.
            if (contentType == "text/csv")
            {
                try
                {
                    // The buffer is sized to the reported file length, so the whole file goes out
                    // in one chunk.
                    var buffer = new byte[file.Size];
                    var fileObjectName = "Export";
                    // The upload name is Export-<ticks>.csv, built from the current tick count.
                    // The user's own file name is not used.
                    var newFileNameWithoutPath = fileObjectName + "-" + DateTime.Now.Ticks + ".csv";
                    // Int64.MaxValue lifts the stream's default maximum size, so large files are
                    // not refused when opened.
                    using (var stream = file.OpenReadStream(Int64.MaxValue))
                    {
                        var totalRead = 0;
                        // ReadAsync may return fewer bytes than asked for, so reading loops until
                        // the buffer is full. With a 1000-byte file, reads of 600 and 400 end the
                        // loop at totalRead 1000. A zero read stops early and leaves the rest of
                        // the buffer as zeros.
                        while (totalRead < buffer.Length)
                        {
                            var read = await stream.ReadAsync(buffer.AsMemory(totalRead));
                            if (read == 0)
                                break;
                            totalRead += read;
                        }
                    }

                    var fileChunk = new FileChunk() {Data=buffer,  FileNameNoPath= newFileNameWithoutPath };

                    await ApiCalls.ImportItemsCsv(fileChunk);

                    Snackbar.Add("Importivanje zavrseno", Severity.Info);
                    await Refresh();
                }
                catch (Exception exc)
                {
                    Snackbar.Add(exc.Message, Severity.Error);
                }
            }
            else
            {
                Snackbar.Add("Greska odabrani fajl nije u dobrom fromatu", Severity.Error);
            }
            IsUploading = false;
            await InvokeAsync(() => StateHasChanged());
        }
        /// <summary>
        /// Only failures are reported here; any result of the export stays inside ExportToCsv.
        /// </summary>
        async void ExportCsv()
        {
            try
            {
                await ApiCalls.ExportToCsv();
            }
            catch (Exception exc)
            {
                Snackbar.Add(exc.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Opens ItemDialog in new-item mode. Success is shown only when the dialog is not canceled
        /// and returns true as its data.
        /// </summary>
        async void AddEsirItem()
        {
            try
            {
                DialogOptions options = new DialogOptions() { CloseOnEscapeKey = true, Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge,NoHeader=true };
                DialogParameters parameters = new DialogParameters();
                parameters.Add("IsNew", true);
                var result = await DialogService.Show<ItemDialog>("", parameters, options).Result;

                if (!result.Canceled && (bool)result.Data)
                {
                    Snackbar.Add("Artikal je uspešno dodat", Severity.Info);
                    await Refresh();
                    await InvokeAsync(() => StateHasChanged());
                }

            }
            catch (Exception exc)
            {
                Snackbar.Add(exc.Message, Severity.Error);
            }
        }

        /// <summary>
        /// On failure, esirItems keeps its previous value and the error is shown, so callers carry
        /// on normally.
        /// </summary>
        protected async Task Refresh()
        {
            try
            {
                esirItems = await ApiCalls.GetEsirItems();

            }
            catch (Exception exc)
            {
                Snackbar.Add(exc.Message, Severity.Error);
            }
        }
        /// <summary>
        /// An Id of 0 is ignored. Otherwise ItemDialog opens with that Id, and any close that is
        /// not canceled is reported as a successful edit and reloads the list.
        /// </summary>
        async void Edit(int Id)
        {
            if (Id == 0)
                return;
            try
            {
                DialogOptions options = new DialogOptions() { CloseOnEscapeKey = true, Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge, NoHeader = true };
                DialogParameters parameters = new DialogParameters();
                parameters.Add("Id", Id);
                var result = await DialogService.Show<ItemDialog>("", parameters, options).Result;

                if (!result.Canceled)
                {
                    Snackbar.Add("Artikal je uspešno izmenjen", Severity.Info);
                    await Refresh();
                    await InvokeAsync(() => StateHasChanged());
                }
            }
            catch (Exception exc)
            {
                Snackbar.Add(exc.Message, Severity.Error);
            }
        }
        /// <summary>
        /// Asks for confirmation before removing the item by id. On success the list is reloaded
        /// from the API rather than the entry being removed locally.
        /// </summary>
        async void Delete(int id)
        {
            var parameters = new DialogParameters();
            parameters.Add("ContentText", "Da li ste sigurni da zelite da obrišete artikal?");
            parameters.Add("ButtonText", "Obriši");
            parameters.Add("Color", Color.Error);

            var options = new DialogOptions() { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
            var result = await DialogService.Show<DialogComponent>("Brisanje Artikla", parameters, options).Result;
            if (!result.Canceled)
            {
                try
                {
                    await ApiCalls.RemoveEsirItem(id);
                    Snackbar.Add("Artikal uspešno obrisan", Severity.Info);
                    await Refresh();
                    StateHasChanged();
                }
                catch (Exception exc)
                {
                    Snackbar.Add(exc.Message, Severity.Error);

                }
            }
        }
    }
}
