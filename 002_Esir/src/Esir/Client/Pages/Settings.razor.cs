/*
 * Settings editor page for the Esir service. On initialization it loads the current EsirSettings
 * through IEsirApiCalls and copies them into a long-lived model, then renders a MudBlazor form
 * built by hand with RenderTreeBuilder; the save button sends the model back. Each input is bound
 * by a Value attribute plus a ValueChanged callback that writes straight into model or into page
 * state, so model is the shared state between rendering and the API calls. The PFR type is edited
 * through the int _SdcTypeId, which InitModel fills and UpdateSettings converts back before
 * saving. Certificate and printer lookups work as two-step pickers: a search button loads
 * candidates and opens a select, and a check button copies the chosen value into the model.
 * Failures of the load, save, certificate and printer-list calls are caught and shown as error
 * snackbars.
 */
using Esir.Api;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Esir.Client.Pages
{
    [Authorize]
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        /// <summary>
        /// Integer mirror of model.SdcType, used as the value of the PFR type select. A value of 0
        /// shows the L-PFR fields in RenderSdcCard, and any other value shows the V-PFR fields. It
        /// stays in step with the model only because InitModel sets it after copying SdcType and
        /// UpdateSettings writes it back.
        /// </summary>
        int _SdcTypeId { get; set; }


        /// <summary>
        /// GetEnums runs synchronously before the first await, so both wrapper lists are already
        /// filled when Blazor renders the page while GetSettings is still pending. That first
        /// render shows the defaults of the new EsirSettings held in model.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            GetEnums();
            await GetSettings();
        }

        /// <summary>
        /// Builds one wrapper per enum value, in the order Enum.GetValues returns them, to feed the
        /// PFR type and printer type selects. The lists are appended to, not cleared, so a second
        /// call would duplicate every option. It is called from OnInitializedAsync, which runs once
        /// per component instance.
        /// </summary>
        private void GetEnums()
        {
            foreach (SdcType e in Enum.GetValues(typeof(SdcType)))
            {
                _SdcTypesWrap.Add(new SdcTypeEnumWrapper(e));
            }
            foreach (PrinterType p in Enum.GetValues(typeof(PrinterType)))
            {
                _PrinterTypeWrap.Add(new PrinterTypeEnumWrapper(p));
            }
        }

        /// <summary>
        /// Saves the whole model. For example, if the user picked the option whose int value is 1,
        /// Enum.ToObject turns 1 into the SdcType member with that value before the model is
        /// posted. The conversion has to happen here because the select edits _SdcTypeId, not
        /// model.SdcType. An info snackbar confirms success, and any exception becomes an error
        /// snackbar with its message on a new line.
        /// </summary>
        async Task UpdateSettings()
        {
            try
            {
                model.SdcType = (SdcType)Enum.ToObject(typeof(SdcType), _SdcTypeId);
                await ApiCalls.UpdateSettings(model);
                Alert.Add("Podešavanja sačuvana", Severity.Info);
            }
            catch (Exception ex)
            {
                Alert.Add("Greška!" + System.Environment.NewLine + ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Loads stored settings once on initialization. A null result leaves model at its
        /// defaults, and an exception only produces an error snackbar, so the page still renders
        /// with whatever model holds.
        /// </summary>
        async Task GetSettings()
        {
            try
            {
                var result = await ApiCalls.GetSettings();
                if (result != null)
                {
                    InitModel(result);
                }
            }
            catch (Exception ex)
            {
                Alert.Add("Greška!" + System.Environment.NewLine + ex.Message, Severity.Error);

            }
        }

        /// <summary>
        /// Handler of the search button next to the certificate field. It loads the candidate
        /// certificates, opens the picker and preselects the thumbprint already in the model, so
        /// the select starts on the current value. If the call throws, selectingCertificate stays
        /// false and the previous list is kept.
        /// </summary>
        async Task GetCertificates()
        {
            try
            {
                certificateInfos = await ApiCalls.GetCertificates();
                selectingCertificate = true;
                selectedThumprint = model.VsdcCertificateThumb;

            }
            catch (Exception ex)
            {
                Alert.Add("Greška!" + System.Environment.NewLine + ex.Message, Severity.Error);

            }
        }

        /// <summary>
        /// Check button of the certificate picker. It closes the picker and copies the selected
        /// thumbprint into the model only when one is chosen, so an empty selection keeps the
        /// current value. The close button just clears selectingCertificate without touching the
        /// model.
        /// </summary>
        void SelectCertificate()
        {
            selectingCertificate = false;
            if (!String.IsNullOrEmpty(selectedThumprint))
            {
                model.VsdcCertificateThumb = selectedThumprint;
            }
        }

        /// <summary>
        /// Pre-check for GetPrinters. It returns false, with an error snackbar, only when the
        /// printing service reports no attention and the printer type is PosPrinter. For any other
        /// printer type the result is true whatever the service reports.
        /// </summary>
        async Task<bool> IsPrintingServiceActive()
        {
            var attention = await ApiCalls.PrintingServiceAttention();
            if (!attention && model.PrinterType == PrinterType.PosPrinter)
            {
                Alert.Add("Printing servis nije dostupan", Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Search button handler for the printer field. It asks the API for printers of the
        /// currently selected printer type, opens the picker and preselects the stored printer
        /// name. Nothing is fetched when IsPrintingServiceActive returns false.
        /// </summary>
        async Task GetPrinters()
        {
            if (await IsPrintingServiceActive())
            {
                try
                {
                    printerInfos = await ApiCalls.GetPrinters(model.PrinterType);
                    selectingPrinter = true;
                    selectedPrinterName = model.PrinterName;
                }
                catch (Exception ex)
                {

                    Alert.Add("Greska! " + ex.Message, Severity.Error);
                }
            }
        }

        /// <summary>
        /// Check button of the printer picker; like SelectCertificate, an empty selection leaves
        /// model.PrinterName unchanged.
        /// </summary>
        void SelectPrinter()
        {
            selectingPrinter = false;
            if (!String.IsNullOrEmpty(selectedPrinterName))
            {
                model.PrinterName = selectedPrinterName;
            }
        }

        /// <summary>
        /// Copies each setting field by field into the existing model instance, so the MudForm
        /// whose Model attribute points at model keeps working on the same object. A settings field
        /// not listed here keeps its default in the form and is sent back that way on save.
        /// _SdcTypeId must be set after model.SdcType is copied, otherwise it would mirror the old
        /// value.
        /// </summary>
        void InitModel(EsirSettings settings)
        {
            model.FileModeEnabled = settings.FileModeEnabled;
            model.FileProcessingInterval = settings.FileProcessingInterval;
            model.InputFolder = settings.InputFolder;
            model.OutputFolder = settings.OutputFolder;
            model.DBPath = settings.DBPath;
            model.LogLevel = settings.LogLevel;
            model.LogPath = settings.LogPath;

            model.SdcType = settings.SdcType;
            model.SdcServiceHost = settings.SdcServiceHost;
            model.SdcServicePort = settings.SdcServicePort;
            model.VsdcServiceUrl = settings.VsdcServiceUrl;
            model.VsdcPac = settings.VsdcPac;
            model.VsdcCertificateThumb = settings.VsdcCertificateThumb;

            model.Port = settings.Port;

            model.PrintingServiceHost = settings.PrintingServiceHost;
            model.PrintingServicePort = settings.PrintingServicePort;

            _SdcTypeId = (int)model.SdcType;

            model.PrinterType = settings.PrinterType;
            model.PrinterName = settings.PrinterName;
            model.TextAfter = settings.TextAfter;
            model.TextBefore = settings.TextBefore;
            model.UseTemplate = settings.UseTemplate;
            model.AutoCashDrawerKickOut = settings.AutoCashDrawerKickOut;
            model.AppendCodeToEsirItemName = settings.AppendCodeToEsirItemName;
        }
        #region Layout

        /// <summary>
        /// Renders the page title and one MudCard that hosts the form, with the RenderPage method
        /// passed as the card's RenderFragment. Sequence numbers are fixed constants, ascending in
        /// source order, which Blazor's diffing relies on to match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h5);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Opšta podešavanja")));
            builder.CloseComponent();

            builder.OpenComponent<MudCard>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the form holding the setting cards, then the action bar with the save button.
        /// AddComponentReferenceCapture stores the MudForm instance in form once it has been
        /// rendered, and form is null before that. The save callback targets this component, so the
        /// page re-renders after UpdateSettings finishes.
        /// </summary>
        void RenderPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Model", model);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderForm);
            builder.AddComponentReferenceCapture(3, reference => form = (MudForm)reference);
            builder.CloseComponent();

            builder.OpenComponent<MudCardActions>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                actions.AddAttribute(1, "Variant", Variant.Filled);
                actions.AddAttribute(2, "Color", Color.Primary);
                actions.AddAttribute(3, "Class", "ml-auto");
                actions.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateSettings));
                actions.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Sačuvaj")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each card goes through AddCard, which opens its own region, so every card's internal
        /// sequence numbers can start at 0 without clashing with the others.
        /// </summary>
        void RenderForm(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, RenderGeneralCard);
            AddCard(builder, 1, RenderFileCard);
            AddCard(builder, 2, RenderSdcCard);
            AddCard(builder, 3, RenderPrinterCard);
            AddCard(builder, 4, RenderAdvertisingCard);
            AddCard(builder, 5, RenderCashDrawerCard);
            AddCard(builder, 6, RenderReceiptCard);
        }

        /// <summary>
        /// The general card has no header. The log level select lists every EsirLogLevel value with
        /// its enum name as text. All items share sequence 0, which works because each
        /// AddSelectItem call opens its own region.
        /// </summary>
        void RenderGeneralCard(RenderTreeBuilder builder)
        {
            AddCardContent(builder, 0, content =>
            {
                AddTextField(content, 0, () => model.DBPath, "Putanja do baze", model.DBPath, value => model.DBPath = value, "Za podrazumevanu vrednost ostaviti prazno");
                AddNumericField(content, 1, "Port servisa", () => model.Port, model.Port, value => model.Port = value);
                AddTextField(content, 2, () => model.LogPath, "Putanja do logova", model.LogPath, value => model.LogPath = value, "Za podrazumevanu vrednost ostaviti prazno");
                AddSelect(content, 3, "Nivo Logovanja", false, model.LogLevel, value => model.LogLevel = value, items =>
                {
                    foreach (EsirLogLevel level in Enum.GetValues(typeof(EsirLogLevel)))
                    {
                        AddSelectItem(items, 0, level, level.ToString());
                    }
                });
            });
        }

        /// <summary>
        /// File mode fields. The processing interval is edited as a plain int in seconds, as the
        /// label states, and no range is enforced on this page.
        /// </summary>
        void RenderFileCard(RenderTreeBuilder builder)
        {
            AddCardHeader(builder, 0, "Rad sa fajlovima");
            AddCardContent(builder, 1, content =>
            {
                AddCheckBox(content, 0, "Aktivan", model.FileModeEnabled, value => model.FileModeEnabled = value, "m-2");
                AddTextField(content, 1, () => model.InputFolder, "Putanja do ulaznog foldera", model.InputFolder, value => model.InputFolder = value);
                AddTextField(content, 2, () => model.OutputFolder, "Putanja do izlaznog foldera", model.OutputFolder, value => model.OutputFolder = value);
                AddNumericField(content, 3, "Interval procesiranja fajlova (sekunde)", () => model.FileProcessingInterval, model.FileProcessingInterval, value => model.FileProcessingInterval = value);
            });
        }

        /// <summary>
        /// Options use the enum value cast to int as the select value, so the select works on int
        /// and writes into _SdcTypeId. Changing the select re-renders the card, so the field group
        /// below switches at once.
        /// </summary>
        void RenderSdcCard(RenderTreeBuilder builder)
        {
            AddCardHeader(builder, 0, "PFR podešavanja");
            AddCardContent(builder, 1, content =>
            {
                AddSelect(content, 0, "Vrsta PFR", false, _SdcTypeId, value => _SdcTypeId = value, items =>
                {
                    foreach (var item in _SdcTypesWrap)
                    {
                        AddSelectItem(items, 0, (int)item.SdcTypeEnum, item.SdcTypeText);
                    }
                });
                AddDivider(content, 1);
                // Value 0 shows the host and port of an L-PFR, and any other value shows the URL,
                // PAC and certificate of a V-PFR. The branches use separate sequence ranges (2–3
                // versus 4–14), so the diff never matches a frame from the other branch.
                if (_SdcTypeId == 0)
                {
                    AddTextField(content, 2, () => model.SdcServiceHost, "L-PFR host", model.SdcServiceHost, value => model.SdcServiceHost = value);
                    AddNumericField(content, 3, "L-PFR port", () => model.SdcServicePort, model.SdcServicePort, value => model.SdcServicePort = value);
                }
                else
                {
                    // The last argument is helper text shown under the field, not a default value,
                    // so an empty URL stays empty in the model.
                    AddTextField(content, 4, () => model.VsdcServiceUrl, "V-PFR host", model.VsdcServiceUrl, value => model.VsdcServiceUrl = value, "https://vsdc.sandbox.suf.purs.gov.rs");
                    AddTextField(content, 5, () => model.VsdcPac, "V-PFR PAC kod", model.VsdcPac, value => model.VsdcPac = value);

                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class", "d-flex align-center");
                    AddTextField(content, 8, () => model.VsdcCertificateThumb, "V-PFR sertifikat ('thumbprint')", model.VsdcCertificateThumb, value => model.VsdcCertificateThumb = value);
                    AddIconButton(content, 9, Icons.Material.Filled.Search, EventCallback.Factory.Create<MouseEventArgs>(this, GetCertificates), Size.Medium);
                    content.CloseElement();

                    // The picker row appears only after GetCertificates succeeds. Each option's
                    // value is the thumbprint, and its text joins IssuedTo, IssuedBy and the
                    // expiration date. The ":d" format uses the current culture's short date
                    // pattern.
                    if (selectingCertificate)
                    {
                        content.OpenElement(10, "div");
                        content.AddAttribute(11, "class", "d-flex align-center");
                        AddSelect(content, 12, null, true, selectedThumprint, value => selectedThumprint = value, items =>
                        {
                            foreach (var cert in certificateInfos)
                            {
                                AddSelectItem(items, 0, cert.Thumbprint, $"{cert.IssuedTo} / {cert.IssuedBy} / {cert.ExpirationDate:d}");
                            }
                        });
                        AddIconButton(content, 13, Icons.Material.Filled.Check, EventCallback.Factory.Create<MouseEventArgs>(this, SelectCertificate), Size.Small);
                        AddIconButton(content, 14, Icons.Material.Filled.Close, EventCallback.Factory.Create<MouseEventArgs>(this, () => selectingCertificate = false), Size.Small);
                        content.CloseElement();
                    }
                }
            });
        }

        void RenderPrinterCard(RenderTreeBuilder builder)
        {
            AddCardHeader(builder, 0, "Podešavanja štampe");
            AddCardContent(builder, 1, content =>
            {
                // This select writes directly into model.PrinterType, which drives both the POS
                // printer section below and the service check in IsPrintingServiceActive. Option
                // values come from each wrapper's PrinterType.Value.
                AddSelect(content, 0, "Vrsta štampača", false, model.PrinterType, value => model.PrinterType = value, items =>
                {
                    foreach (var item in _PrinterTypeWrap)
                    {
                        AddSelectItem(items, 0, item.PrinterType.Value, item.PrinterTypeText);
                    }
                });

                content.OpenElement(1, "div");
                content.AddAttribute(2, "class", "d-flex align-center");
                AddTextField(content, 3, () => model.PrinterName, "Naziv štampača", model.PrinterName, value => model.PrinterName = value, "Ostaviti praznu vrednost za podrazumevani štampač");
                AddIconButton(content, 4, Icons.Material.Filled.Search, EventCallback.Factory.Create<MouseEventArgs>(this, GetPrinters), Size.Medium);
                content.CloseElement();

                // While the picker is open the wrapper div is always emitted, but the select and
                // its buttons are added only when printerInfos is not null. A printer whose Name
                // is null is listed with empty text.
                if (selectingPrinter)
                {
                    content.OpenElement(5, "div");
                    content.AddAttribute(6, "class", "d-flex align-center");
                    if (printerInfos != null)
                    {
                        AddSelect(content, 7, null, true, selectedPrinterName, value => selectedPrinterName = value, items =>
                        {
                            foreach (var printerInfo in printerInfos)
                            {
                                AddSelectItem(items, 0, printerInfo.Name, printerInfo.Name ?? "");
                            }
                        });
                        AddIconButton(content, 8, Icons.Material.Filled.Check, EventCallback.Factory.Create<MouseEventArgs>(this, SelectPrinter), Size.Small);
                        AddIconButton(content, 9, Icons.Material.Filled.Close, EventCallback.Factory.Create<MouseEventArgs>(this, () => selectingPrinter = false), Size.Small);
                    }
                    content.CloseElement();
                }

                // The printing-service host and port are shown only for POS printers, the same
                // type for which IsPrintingServiceActive checks the service.
                if (model.PrinterType == PrinterType.PosPrinter)
                {
                    AddDivider(content, 10);
                    content.OpenComponent<MudText>(11);
                    content.AddAttribute(12, "Typo", Typo.body1);
                    content.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Printing servis podešavanja")));
                    content.CloseComponent();
                    AddTextField(content, 14, () => model.PrintingServiceHost, "Printing service host", model.PrintingServiceHost, value => model.PrintingServiceHost = value);
                    AddNumericField(content, 15, "Printing service port", () => model.PrintingServicePort, model.PrintingServicePort, value => model.PrintingServicePort = value);
                }
            });
        }

        /// <summary>
        /// The header checkbox toggles model.UseTemplate, while the two text areas below stay
        /// editable whatever its state.
        /// </summary>
        void RenderAdvertisingCard(RenderTreeBuilder builder)
        {
            AddCheckBoxHeader(builder, 0, "Podešavanja reklamnog bloka", "Koristi ovaj šablon za reklamni blok", model.UseTemplate, value => model.UseTemplate = value);
            AddCardContent(builder, 1, content =>
            {
                AddTextArea(content, 0, () => model.TextBefore, "Tekst pre računa", model.TextBefore, value => model.TextBefore = value);
                AddTextArea(content, 1, () => model.TextAfter, "Tekst posle računa", model.TextAfter, value => model.TextAfter = value);
            });
        }

        /// <summary>
        /// Header-only card with no content section; the checkbox sets model.AutoCashDrawerKickOut.
        /// </summary>
        void RenderCashDrawerCard(RenderTreeBuilder builder)
        {
            AddCheckBoxHeader(builder, 0, "Podešavanje rada kasir fioke ", "Izbaci fioku posle izdatog računa", model.AutoCashDrawerKickOut, value => model.AutoCashDrawerKickOut = value);
        }

        void RenderReceiptCard(RenderTreeBuilder builder)
        {
            AddCheckBoxHeader(builder, 0, "Podešavanje štampanja računa", "Dodaj kod u nazivu artikla", model.AppendCodeToEsirItemName, value => model.AppendCodeToEsirItemName = value);
        }

        /// <summary>
        /// Each helper wraps its component in OpenRegion(sequence), so the caller's sequence number
        /// identifies the whole block and the frames inside start again at 0.
        /// </summary>
        static void AddCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        static void AddCardContent(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCardContent>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The title is captured by the lambda and rendered as h6 text inside the card header.
        /// </summary>
        static void AddCardHeader(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCardHeader>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                header.AddAttribute(1, "Typo", Typo.h6);
                header.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// "display: block !important" on the header and the "d-block" class on the title stack the
        /// title and checkbox vertically. The method is not static because AddCheckBox builds its
        /// callback with this as receiver.
        /// </summary>
        void AddCheckBoxHeader(RenderTreeBuilder builder, int sequence, string title, string label, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCardHeader>(0);
            builder.AddAttribute(1, "Style", "display: block !important");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                header.AddAttribute(1, "Class", "d-block");
                header.AddAttribute(2, "Typo", Typo.h6);
                header.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                header.CloseComponent();
                AddCheckBox(header, 4, label, value, setter);
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Middle-style divider with vertical margin "my-6", used to separate groups inside a card.
        /// </summary>
        static void AddDivider(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudDivider>(0);
            builder.AddAttribute(1, "DividerType", DividerType.Middle);
            builder.AddAttribute(2, "Class", "my-6");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// For passes MudBlazor the expression of the bound property. Value is what is shown, and
        /// ValueChanged runs setter; because the receiver is this, the page re-renders after each
        /// change. HelperText is added only when given, and the skipped sequence 3 is harmless
        /// because sequence numbers only need to ascend.
        /// </summary>
        void AddTextField(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field, string label, string value, Action<string> setter, string helperText = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "For", field);
            builder.AddAttribute(2, "Label", label);
            if (helperText != null)
            {
                builder.AddAttribute(3, "HelperText", helperText);
            }
            builder.AddAttribute(4, "Value", value);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same binding as AddTextField, but rendered as an outlined field three lines high and
        /// with no helper text.
        /// </summary>
        void AddTextArea(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field, string label, string value, Action<string> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "For", field);
            builder.AddAttribute(2, "Label", label);
            builder.AddAttribute(3, "Variant", Variant.Outlined);
            builder.AddAttribute(4, "Lines", 3);
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Binds an int through MudNumericField, so the model receives a parsed number only through
        /// setter. Note that the label comes before the expression here, the reverse of
        /// AddTextField.
        /// </summary>
        void AddNumericField(RenderTreeBuilder builder, int sequence, string label, Expression<Func<int>> field, int value, Action<int> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudNumericField<int>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "For", field);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// cssClass is optional; when it is null the Class attribute and sequence 1 are omitted.
        /// </summary>
        void AddCheckBox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setter, string cssClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCheckBox<bool>>(0);
            if (cssClass != null)
            {
                builder.AddAttribute(1, "Class", cssClass);
            }
            builder.AddAttribute(2, "Label", label);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// T is inferred from the value argument, so the items fragment must produce MudSelectItem
        /// of the same T, as AddSelectItem does when given values of that type; in RenderSdcCard
        /// both are int. Label is omitted when null, as in the compact picker rows, and Dense is
        /// set only when true.
        /// </summary>
        void AddSelect<T>(RenderTreeBuilder builder, int sequence, string label, bool dense, T value, Action<T> setter, RenderFragment items)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<T>>(0);
            if (label != null)
            {
                builder.AddAttribute(1, "Label", label);
            }
            if (dense)
            {
                builder.AddAttribute(2, "Dense", true);
            }
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.AddAttribute(5, "ChildContent", items);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// One option of a MudSelect&lt;T&gt;: value is what the select reports on choice, and text
        /// is what it shows.
        /// </summary>
        static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every icon button gets the same filled primary styling; only the icon, click handler and
        /// size differ.
        /// </summary>
        static void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, EventCallback<MouseEventArgs> onClick, Size size)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", icon);
            builder.AddAttribute(2, "OnClick", onClick);
            builder.AddAttribute(3, "Variant", Variant.Filled);
            builder.AddAttribute(4, "Color", Color.Primary);
            builder.AddAttribute(5, "Size", size);
            builder.CloseComponent();
            builder.CloseRegion();
        }
        #endregion
        #region Objects

        /// <summary>
        /// Snackbar service used for every success and error message on this page.
        /// </summary>
        [Inject] ISnackbar Alert { get; set; }

        [Inject] private IEsirApiCalls ApiCalls { get; set; }

        [Inject] private HttpClient Http { get; set; }
        #endregion
        #region  vars

        /// <summary>
        /// Created up front so the form can render before GetSettings returns, and InitModel later
        /// fills this same instance.
        /// </summary>
        EsirSettings model = new EsirSettings();

        MudForm form;

        bool selectingCertificate = false;
        string selectedThumprint = null;

        /// <summary>
        /// Starts as an empty list so the certificate select can enumerate it before any lookup.
        /// </summary>
        IEnumerable<CertificateInfo> certificateInfos = new List<CertificateInfo>();

        bool selectingPrinter = false;

        string selectedPrinterName = null;

        /// <summary>
        /// Printer candidates from GetPrinters; RenderPrinterCard checks them for null before
        /// building the select.
        /// </summary>
        IEnumerable<PrinterInfo> printerInfos = new List<PrinterInfo>();

        /// <summary>
        /// Filled once by GetEnums and read by the PFR type and printer type selects.
        /// </summary>
        List<SdcTypeEnumWrapper> _SdcTypesWrap = new List<SdcTypeEnumWrapper>();
        List<PrinterTypeEnumWrapper> _PrinterTypeWrap = new List<PrinterTypeEnumWrapper>();
        #endregion
    }
}
