namespace Esir.Client.Pages.Reports {
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute()]
    [Microsoft.AspNetCore.Components.RouteAttribute("/detailedReport")]
    public partial class DetailedReport : Microsoft.AspNetCore.Components.ComponentBase {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenComponent<MudBlazor.MudText>(1);
            __builder.AddAttribute(2, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h6));
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(4, "Detaljni Izveštaj ");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\r\n\r\n\r\n\r\n");
            __builder.OpenComponent<MudBlazor.MudDivider>(6);
            __builder.AddAttribute(7, "DividerType", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.DividerType>(MudBlazor.DividerType.FullWidth));
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, "\r\n");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "Class", "d-flex m-3");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "style", "display:flex;width:200px; flex-direction:row");
            __builder.OpenElement(13, "div");
            __builder.OpenComponent<MudBlazor.MudDatePicker>(14);
            __builder.AddAttribute(16, "Editable", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddAttribute(17, "ErrorText", (object)("Uneti datum nije validan"));
            __builder.AddAttribute(18, "Class", (object)("m-3"));
            __builder.AddAttribute(19, "Style", (object)("width:200px !important"));
            __builder.AddAttribute(20, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
            __builder.AddAttribute(21, "Placeholder", (object)("Od Datuma"));
            __builder.AddAttribute(22, "Date", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(detailedDailyReportRequest.DateFrom));
            __builder.AddAttribute(23, "DateChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<System.Nullable<System.DateTime>>(this, __value => detailedDailyReportRequest.DateFrom = __value, detailedDailyReportRequest.DateFrom))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\r\n        ");
            __builder.OpenElement(25, "div");
            __builder.OpenComponent<MudBlazor.MudDatePicker>(26);
            __builder.AddAttribute(28, "Editable", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddAttribute(29, "ErrorText", (object)("Uneti datum nije validan"));
            __builder.AddAttribute(30, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
            __builder.AddAttribute(31, "Class", (object)("m-3"));
            __builder.AddAttribute(32, "Style", (object)("width:200px !important"));
            __builder.AddAttribute(33, "Placeholder", (object)("Do Datuma"));
            __builder.AddAttribute(34, "Date", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.DateTime>>(detailedDailyReportRequest.DateTo));
            __builder.AddAttribute(35, "DateChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.DateTime>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<System.Nullable<System.DateTime>>(this, __value => detailedDailyReportRequest.DateTo = __value, detailedDailyReportRequest.DateTo))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n        ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "d-flex mt-3 ");
            __builder.OpenElement(39, "div");
            __builder.OpenComponent<MudBlazor.MudButton>(40);
            __builder.AddAttribute(41, "Class", (object)("ml-3 mt-3 d-print-none"));
            __builder.AddAttribute(42, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>((detailedDailyReportRequest.DateFrom.HasValue && detailedDailyReportRequest.DateTo.HasValue)? _IsLoading : true));
            __builder.AddAttribute(43, "Style", (object)("width:80px"));
            __builder.AddAttribute(44, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
            __builder.AddAttribute(45, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Primary));
            __builder.AddAttribute(46, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShowReport)));
            __builder.AddAttribute(47, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(48, " Prikaži");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\r\n            ");
            __builder.OpenElement(50, "div");
            __builder.OpenComponent<MudBlazor.MudButton>(51);
            __builder.AddAttribute(52, "Class", (object)("ml-3 mt-3 d-print-none"));
            __builder.AddAttribute(53, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!(detailedDailyReportRequest.DateFrom.HasValue && detailedDailyReportRequest.DateTo.HasValue)));
            __builder.AddAttribute(54, "Style", (object)("width:80px"));
            __builder.AddAttribute(55, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Filled));
            __builder.AddAttribute(56, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Info));
            __builder.AddAttribute(57, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PrintReport)));
            __builder.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(59, " Štampaj");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            if (_ShowReport && _EsirInvoiceDetaildDailyReport == null || _IsLoading) {
                __builder.AddMarkupContent(60, "<div class=\"spinner\"></div>");
            }
            if (_ShowReport && _EsirInvoiceDetaildDailyReport != null) {
                __builder.OpenRegion(61);
                BuildReport(__builder, _EsirInvoiceDetaildDailyReport);
                __builder.CloseRegion();
            }
        }

        /// <summary>
        /// The report tables, drawn here and by the Report component.
        /// </summary>
        internal static void BuildReport(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, Esir.Api.Invoice.EsirInvoiceDetailedReport _EsirInvoiceDetaildDailyReport) {
            __builder.AddMarkupContent(0, "<style>\r\n    .text-align-right {\r\n        text-align: right !important\r\n    }\r\n\r\n    .text-align-left {\r\n        text-align: left !important\r\n    }\r\n\r\n    .text-align-center {\r\n        width: 600px;\r\n        text-align: center\r\n    }\r\n</style>\r\n");
            {
                __builder.OpenComponent<MudBlazor.MudSimpleTable>(61);
                __builder.AddAttribute(62, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddAttribute(63, "Style", (object)("width:600px"));
                __builder.AddAttribute(64, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(65, "tbody");
                    __builder2.OpenElement(66, "tr");
                    __builder2.AddMarkupContent(67, "<td>Naziv poreskog obveznika:</td>\r\n                ");
                    __builder2.OpenElement(68, "td");
                    __builder2.AddAttribute(69, "class", "text-align-right");
                    __builder2.AddContent(70, _EsirInvoiceDetaildDailyReport.OrganizationName);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(71, "\r\n            ");
                    __builder2.OpenElement(72, "tr");
                    __builder2.AddMarkupContent(73, "<td>PIB:</td>\r\n                ");
                    __builder2.OpenElement(74, "td");
                    __builder2.AddAttribute(75, "class", "text-align-right");
                    __builder2.AddContent(76, _EsirInvoiceDetaildDailyReport.Tin);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(77, "\r\n            ");
                    __builder2.OpenElement(78, "tr");
                    __builder2.AddMarkupContent(79, "<td>Adresa objekta:</td>\r\n                ");
                    __builder2.OpenElement(80, "td");
                    __builder2.AddAttribute(81, "class", "text-align-right");
                    __builder2.AddContent(82, _EsirInvoiceDetaildDailyReport.Address);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(83, "\r\n            ");
                    __builder2.OpenElement(84, "tr");
                    __builder2.AddMarkupContent(85, "<td>Grad:</td>\r\n                ");
                    __builder2.OpenElement(86, "td");
                    __builder2.AddAttribute(87, "class", "text-align-right");
                    __builder2.AddContent(88, _EsirInvoiceDetaildDailyReport.City);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(89, "\r\n            ");
                    __builder2.AddMarkupContent(90, "<tr><td class=\"bg-light\" colspan=\"2\"></td></tr>");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.OpenComponent<MudBlazor.MudSimpleTable>(91);
                __builder.AddAttribute(92, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddAttribute(93, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                __builder.AddAttribute(94, "Style", (object)("width:600px"));
                __builder.AddAttribute(95, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(96, "tbody");
                    __builder2.OpenElement(97, "tr");
                    __builder2.AddMarkupContent(98, "<td>Avans prodaja:</td>\r\n                    ");
                    __builder2.OpenElement(99, "td");
                    __builder2.AddAttribute(100, "class", "text-align-right");
                    __builder2.AddContent(101, _EsirInvoiceDetaildDailyReport.AdvanceSale.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(102, "\r\n                ");
                    __builder2.OpenElement(103, "tr");
                    __builder2.AddMarkupContent(104, "<td>Avans realizacija:</td>\r\n                    ");
                    __builder2.OpenElement(105, "td");
                    __builder2.AddAttribute(106, "class", "text-align-right");
                    __builder2.AddContent(107, _EsirInvoiceDetaildDailyReport.AdvanceRealization.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(108, "\r\n                ");
                    __builder2.OpenElement(109, "tr");
                    __builder2.AddMarkupContent(110, "<td>Avans refundacija</td>\r\n                    ");
                    __builder2.OpenElement(111, "td");
                    __builder2.AddAttribute(112, "class", "text-align-right");
                    __builder2.AddContent(113, _EsirInvoiceDetaildDailyReport.AdvanceRefundReal.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(114, "\r\n                ");
                    __builder2.OpenElement(115, "tr");
                    __builder2.AddMarkupContent(116, "<td>Avans ukupno:</td>\r\n                    ");
                    __builder2.OpenElement(117, "td");
                    __builder2.AddAttribute(118, "class", "text-align-right");
                    __builder2.AddContent(119, _EsirInvoiceDetaildDailyReport.AdvanceTotal.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(120, "\r\n                ");
                    __builder2.AddMarkupContent(121, "<tr><td class=\"bg-light\" colspan=\"2\"></td></tr>");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.OpenComponent<MudBlazor.MudSimpleTable>(122);
                __builder.AddAttribute(123, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddAttribute(124, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                __builder.AddAttribute(125, "Style", (object)("width:600px"));
                __builder.AddAttribute(126, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(127, "tbody");
                    __builder2.OpenElement(128, "tr");
                    __builder2.AddMarkupContent(129, "<td>Promet prodaja:</td>\r\n                ");
                    __builder2.OpenElement(130, "td");
                    __builder2.AddAttribute(131, "class", "text-align-right");
                    __builder2.AddContent(132, _EsirInvoiceDetaildDailyReport.TurnoverSale.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(133, "\r\n            ");
                    __builder2.OpenElement(134, "tr");
                    __builder2.AddMarkupContent(135, "<td>Promet refundacija</td>\r\n                ");
                    __builder2.OpenElement(136, "td");
                    __builder2.AddAttribute(137, "class", "text-align-right");
                    __builder2.AddContent(138, _EsirInvoiceDetaildDailyReport.TurnoverRefund.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(139, "\r\n            ");
                    __builder2.OpenElement(140, "tr");
                    __builder2.AddMarkupContent(141, "<td>Promet storno:</td>\r\n                ");
                    __builder2.OpenElement(142, "td");
                    __builder2.AddAttribute(143, "class", "text-align-right");
                    __builder2.AddContent(144, _EsirInvoiceDetaildDailyReport.TurnoverCancellation.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(145, "\r\n            ");
                    __builder2.AddMarkupContent(146, "<tr><td class=\"bg-light\" colspan=\"2\"></td></tr>\r\n            ");
                    __builder2.OpenElement(147, "tr");
                    __builder2.AddMarkupContent(148, "<td>Promet ukupno:</td>\r\n                ");
                    __builder2.OpenElement(149, "td");
                    __builder2.AddAttribute(150, "class", "text-align-right");
                    __builder2.AddContent(151, _EsirInvoiceDetaildDailyReport.TurnoverTotal.ToString("N2"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                if (_EsirInvoiceDetaildDailyReport.AdvancedPaymentTypes.Any()) {
                    __builder.OpenComponent<MudBlazor.MudText>(152);
                    __builder.AddAttribute(153, "Class", (object)("mt-2 mb-2 text-align-center"));
                    __builder.AddAttribute(154, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h6));
                    __builder.AddAttribute(155, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(156, "Avansi po načinima plaćanja");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.OpenComponent<MudBlazor.MudSimpleTable>(157);
                    __builder.AddAttribute(158, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder.AddAttribute(159, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                    __builder.AddAttribute(160, "Style", (object)("width:600px"));
                    __builder.AddAttribute(161, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(162, "<thead><tr><th></th>\r\n                    <th class=\"text-align-right\">Prodaja</th>\r\n                    <th class=\"text-align-right\">Refundacija</th>\r\n                    <th class=\"text-align-right\">Ukupno</th></tr></thead>\r\n            ");
                        __builder2.OpenElement(163, "tbody");
                        foreach (var AdvancedBalance in _EsirInvoiceDetaildDailyReport.AdvancedPaymentTypes) {
                            __builder2.OpenElement(164, "tr");
                            __builder2.OpenElement(165, "td");
                            __builder2.AddAttribute(166, "class", "text-align-left");
                            __builder2.AddContent(167, AdvancedBalance.PaymentTypeText);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(168, "\r\n                        ");
                            __builder2.OpenElement(169, "td");
                            __builder2.AddAttribute(170, "class", "text-align-right");
                            __builder2.AddContent(171, AdvancedBalance.SaleAmount.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(172, "\r\n                        ");
                            __builder2.OpenElement(173, "td");
                            __builder2.AddAttribute(174, "class", "text-align-right");
                            __builder2.AddContent(175, AdvancedBalance.RefundAmount.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(176, "\r\n                        ");
                            __builder2.OpenElement(177, "td");
                            __builder2.AddAttribute(178, "class", "text-align-right");
                            __builder2.AddContent(179, AdvancedBalance.Total.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        __builder2.AddMarkupContent(180, "<tr><td class=\"bg-light\" colspan=\"4\"></td></tr>\r\n                ");
                        __builder2.OpenElement(181, "tr");
                        __builder2.AddMarkupContent(182, "<td class=\"text-align-left\">Korekcija:</td>\r\n                    <td></td>\r\n                    <td></td>\r\n                    ");
                        __builder2.OpenElement(183, "td");
                        __builder2.AddAttribute(184, "style", "text-align:right");
                        __builder2.AddContent(185, _EsirInvoiceDetaildDailyReport.AdvanceRefundReal.ToString("#,##0.00"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(186, "\r\n                ");
                        __builder2.OpenElement(187, "tr");
                        __builder2.AddMarkupContent(188, "<td class=\"text-align-left\">Ukupno:</td>\r\n                    <td></td>\r\n                    <td></td>\r\n                    ");
                        __builder2.OpenElement(189, "td");
                        __builder2.AddAttribute(190, "style", "text-align:right");
                        __builder2.AddContent(191, _EsirInvoiceDetaildDailyReport.AdvancedPaymentTypesTotal.ToString("#,##0.00"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    ));
                    __builder.CloseComponent();
                }
                __builder.OpenComponent<MudBlazor.MudText>(192);
                __builder.AddAttribute(193, "Class", (object)("mt-2 mb-2 text-align-center"));
                __builder.AddAttribute(194, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h6));
                __builder.AddAttribute(195, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(196, "Promet po načinima plaćanja");
                }
                ));
                __builder.CloseComponent();
                __builder.OpenComponent<MudBlazor.MudSimpleTable>(197);
                __builder.AddAttribute(198, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddAttribute(199, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                __builder.AddAttribute(200, "Style", (object)("width:600px"));
                __builder.AddAttribute(201, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(202, "<thead><tr><th></th>\r\n                <th class=\"text-align-right\">Prodaja</th>\r\n                <th class=\"text-align-right\">Refundacija</th>\r\n                <th class=\"text-align-right\">Ukupno</th></tr></thead>\r\n        ");
                    __builder2.OpenElement(203, "tbody");
                    foreach (var BalanceInvoices in _EsirInvoiceDetaildDailyReport.PaymentTypesAmount) {
                        __builder2.OpenElement(204, "tr");
                        __builder2.OpenElement(205, "td");
                        __builder2.AddAttribute(206, "class", "text-align-left");
                        __builder2.AddContent(207, BalanceInvoices.PaymentTypeText);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(208, "\r\n                    ");
                        __builder2.OpenElement(209, "td");
                        __builder2.AddAttribute(210, "class", "text-align-right");
                        __builder2.AddContent(211, BalanceInvoices.SaleAmount.ToString("N2"));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(212, "\r\n                    ");
                        __builder2.OpenElement(213, "td");
                        __builder2.AddAttribute(214, "class", "text-align-right");
                        __builder2.AddContent(215, BalanceInvoices.RefundAmount.ToString("N2"));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(216, "\r\n                    ");
                        __builder2.OpenElement(217, "td");
                        __builder2.AddAttribute(218, "class", "text-align-right");
                        __builder2.AddContent(219, BalanceInvoices.Total.ToString("N2"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.AddMarkupContent(220, "<tr><td class=\"bg-light\" colspan=\"4\"></td></tr>\r\n            ");
                    __builder2.OpenElement(221, "tr");
                    __builder2.AddMarkupContent(222, "<td class=\"text-align-left\">Ukupno:</td>\r\n                <td></td>\r\n                <td></td>\r\n                ");
                    __builder2.OpenElement(223, "td");
                    __builder2.AddAttribute(224, "style", "text-align:right");
                    __builder2.AddContent(225, _EsirInvoiceDetaildDailyReport.PaymentTypesAmountTotal.ToString("#,##0.00"));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                if (_EsirInvoiceDetaildDailyReport.CashBalance.Any()) {
                    __builder.OpenComponent<MudBlazor.MudText>(226);
                    __builder.AddAttribute(227, "Class", (object)("mt-2 mb-2 text-align-center"));
                    __builder.AddAttribute(228, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h6));
                    __builder.AddAttribute(229, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddContent(230, "Stanje blagajne");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.OpenComponent<MudBlazor.MudSimpleTable>(231);
                    __builder.AddAttribute(232, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder.AddAttribute(233, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                    __builder.AddAttribute(234, "Style", (object)("width:600px"));
                    __builder.AddAttribute(235, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(236, "<thead><tr><th></th>\r\n                    <th class=\"text-align-right\">Prodaja</th>\r\n                    <th class=\"text-align-right\">Refundacija</th>\r\n                    <th class=\"text-align-right\">Ukupno</th></tr></thead>\r\n            ");
                        __builder2.OpenElement(237, "tbody");
                        foreach (var BalanceInvoices in _EsirInvoiceDetaildDailyReport.CashBalance) {
                            __builder2.OpenElement(238, "tr");
                            __builder2.OpenElement(239, "td");
                            __builder2.AddAttribute(240, "class", "text-align-left");
                            __builder2.AddContent(241, BalanceInvoices.PaymentTypeText);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(242, "\r\n                        ");
                            __builder2.OpenElement(243, "td");
                            __builder2.AddAttribute(244, "class", "text-align-right");
                            __builder2.AddContent(245, BalanceInvoices.SaleAmount.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(246, "\r\n                        ");
                            __builder2.OpenElement(247, "td");
                            __builder2.AddAttribute(248, "class", "text-align-right");
                            __builder2.AddContent(249, BalanceInvoices.RefundAmount.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(250, "\r\n                        ");
                            __builder2.OpenElement(251, "td");
                            __builder2.AddAttribute(252, "class", "text-align-right");
                            __builder2.AddContent(253, BalanceInvoices.Total.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        __builder2.AddMarkupContent(254, "<tr><td class=\"bg-light\" colspan=\"4\"></td></tr>\r\n                ");
                        __builder2.OpenElement(255, "tr");
                        __builder2.AddMarkupContent(256, "<td class=\"text-align-left\">Korekcija:</td>\r\n                    <td></td>\r\n                    <td></td>\r\n                    ");
                        __builder2.OpenElement(257, "td");
                        __builder2.AddAttribute(258, "style", "text-align:right");
                        __builder2.AddContent(259, _EsirInvoiceDetaildDailyReport.AdvanceRefundReal.ToString("#,##0.00"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(260, "\r\n                ");
                        __builder2.OpenElement(261, "tr");
                        __builder2.AddMarkupContent(262, "<td class=\"text-align-left\">Ukupno:</td>\r\n                    <td></td>\r\n                    <td></td>\r\n                    ");
                        __builder2.OpenElement(263, "td");
                        __builder2.AddAttribute(264, "style", "text-align:right");
                        __builder2.AddContent(265, _EsirInvoiceDetaildDailyReport.CashBalanceTotal.ToString("#,##0.00"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    ));
                    __builder.CloseComponent();
                }
                if (_EsirInvoiceDetaildDailyReport.InovicesTaxes.Any()) {
                    __builder.OpenComponent<MudBlazor.MudText>(266);
                    __builder.AddAttribute(267, "Class", (object)("mt-2 mb-2 text-align-center"));
                    __builder.AddAttribute(268, "Typo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Typo>(MudBlazor.Typo.h6));
                    __builder.AddAttribute(269, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddContent(270, "Promet po stopama");
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(271, "\r\n        ");
                    __builder.OpenComponent<MudBlazor.MudSimpleTable>(272);
                    __builder.AddAttribute(273, "Dense", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder.AddAttribute(274, "Class", (object)("mb-2"));
                    __builder.AddAttribute(275, "Elevation", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                    __builder.AddAttribute(276, "Style", (object)("width:600px"));
                    __builder.AddAttribute(277, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        __builder2.AddMarkupContent(278, "<thead><tr><th>Oznaka</th>\r\n                    <th>Ime</th>\r\n                    <th class=\"text-align-right\">Stopa</th>\r\n                    <th class=\"text-align-right\">Porez</th></tr></thead>\r\n            ");
                        __builder2.OpenElement(279, "tbody");
                        foreach (var item in _EsirInvoiceDetaildDailyReport.InovicesTaxes) {
                            __builder2.OpenElement(280, "tr");
                            __builder2.OpenElement(281, "td");
                            __builder2.AddContent(282, item.TaxLabelText);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(283, "\r\n                        ");
                            __builder2.OpenElement(284, "td");
                            __builder2.AddContent(285, item.TaxCategoryName);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(286, "\r\n                        ");
                            __builder2.OpenElement(287, "td");
                            __builder2.AddAttribute(288, "class", "text-align-right");
                            __builder2.AddContent(289, item.TaxRate.ToString("N2"));
                            __builder2.AddContent(290, " %");
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(291, "\r\n                        ");
                            __builder2.OpenElement(292, "td");
                            __builder2.AddAttribute(293, "class", "text-align-right");
                            __builder2.AddContent(294, item.TaxAmount.ToString("N2"));
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        __builder2.AddMarkupContent(295, "<tr><td class=\"bg-light\" colspan=\"5\"></td></tr>\r\n                ");
                        __builder2.OpenElement(296, "tr");
                        __builder2.AddMarkupContent(297, "<td class=\"text-align-left\">Ukupno:</td>\r\n                    <td></td>\r\n                    <td></td>\r\n                    ");
                        __builder2.OpenElement(298, "td");
                        __builder2.AddAttribute(299, "style", "text-align:right");
                        __builder2.AddContent(300, _EsirInvoiceDetaildDailyReport.TotalTaxAmount.ToString("#,##0.00"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    ));
                    __builder.CloseComponent();
                }
            }
        }
        #pragma warning disable 1591
        #pragma warning restore 1591
    }
}
