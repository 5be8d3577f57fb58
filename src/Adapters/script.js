/*
 * Defense Manager page script. The mod runs this file inside the game's web UI page, where it
 * draws the HUD shield button, the Layout-screen bar, the defense panel (Yard, Power and Settings
 * tabs) and status toasts. The mod drives it through window.__sldefense (live, layout, open, show,
 * close, status) and sets the words in window.__sldefenseWords; the page posts the player's
 * choices back as "slmod|defensemanager|..." through window.webLayer.send. Running the file again
 * replaces the previous install. Plain ES2017, no libraries; the CSS is injected from here.
 */
(function () {
  "use strict";
  const PREFIX = "slmod|defensemanager|";
  const MODES = { WaveOnly: "modeWaveOnly", Proximity: "modeProximity", AlwaysOn: "modeAlwaysOn", Default: "modeDefault" };
  const STATES = { broken: "broken", damaged: "damaged", intact: "intact" };
  const doc = document;

  if (window.__sldefense && window.__sldefense.dispose) {
    try { window.__sldefense.dispose(); } catch (e) { /* an older install may be half gone */ }
  }
  for (const id of ["sld-root", "sld-style"]) {
    const old = doc.getElementById(id);
    if (old) old.parentNode.removeChild(old);
  }

  // What the page holds between calls. rows maps an id to the last whole row sent with it;
  // sel is "" (the repair list), "d:<id>" a defense, "r:<n>" a row or "s:<name>" a square.
  const S = { live: false, key: "", bar: null, open: false, view: null, rows: {}, tab: "yard", sel: "", pending: false, timer: 0 };

  // ---- helpers -------------------------------------------------------------------------------
  function send(text) {
    try { window.webLayer.send(PREFIX + text); } catch (e) { console.warn("sldefense: no webLayer", e); }
  }

  // A word by key with {0}, {1}, {2} filled in; a missing key reads as the key itself.
  function w(key, ...args) {
    const words = window.__sldefenseWords || {};
    const text = typeof words[key] === "string" ? words[key] : key;
    return text.replace(/\{(\d)\}/g, (m, i) => (args[i] === undefined || args[i] === null ? m : String(args[i])));
  }

  function esc(v) {
    return String(v === undefined || v === null ? "" : v)
      .replace(/[&<>"']/g, (c) => ({ "&": "&amp;", "<": "&lt;", ">": "&gt;", '"': "&quot;", "'": "&#39;" })[c]);
  }

  const t = (key, ...args) => esc(w(key, ...args));
  const para = (text, cls) => '<div class="' + (cls || "sld-muted") + '">' + esc(text) + "</div>";
  const state = (d) => STATES[d.state] || "intact";
  const needs = (d) => state(d) !== "intact";
  const onGrid = (d) => d.row !== null && d.row !== undefined;
  const where = (d) => (onGrid(d) ? w("where", d.row, d.col) : w("offGrid"));
  const modeWord = (name) => w(MODES[name] || name);
  const num = (v) => String(Math.round(parseFloat(v) * 100) / 100);

  // An icon from the web root, or the first letter of the name in a box; px sizes it. A path that
  // failed once is drawn as the letter from then on, since a redrawn image may not fail again.
  const broken = new Set();
  function icon(src, name, cls, px) {
    const l = esc((Array.from(String(name || "").trim())[0] || "?").toUpperCase());
    const size = px ? ' style="width:' + px + "px;height:" + px + 'px"' : "";
    cls = "sld-ic" + (cls ? " " + cls : "");
    return src && !broken.has(src)
      ? '<img class="' + cls + '"' + size + ' src="' + esc(src) + '" alt="" data-l="' + l + '">'
      : '<span class="' + cls + ' sld-lt"' + size + ">" + l + "</span>";
  }

  function btn(label, attrs, off, cls) {
    return '<button class="sld-btn' + (cls ? " " + cls : "") + '" ' + attrs + (off ? " disabled" : "") + ">" + esc(label) + "</button>";
  }

  // ---- elements ------------------------------------------------------------------------------
  const style = doc.createElement("style");
  style.id = "sld-style";
  style.textContent = `
#sld-root{position:fixed;left:0;top:0;width:0;height:0;z-index:2147480000;font:13px/1.35 'Segoe UI',Arial,sans-serif;color:#e9e4d6;text-align:left}
#sld-root *{box-sizing:border-box}
#sld-root [hidden]{display:none!important}
#sld-root small,.sld-sub{display:block;color:#a9a28f;font-size:12px}
#sld-root ::-webkit-scrollbar{width:10px;background:#1d1e1a}
#sld-root ::-webkit-scrollbar-thumb{background:#5a5140;border-radius:5px}
.sld-btn{font:inherit;color:#f2ecd9;background:#4a4231;border:1px solid #8a7a52;border-radius:3px;padding:4px 10px;margin:0;cursor:pointer;white-space:nowrap}
.sld-btn:hover{background:#5d533b}
.sld-btn:disabled{opacity:.45;cursor:default;background:#3a372f}
.sld-btn.sld-danger{background:#5a2d27;border-color:#9a5a4e}
.sld-btn.sld-on{background:#7a6330;border-color:#d8b25a;color:#fff}
.sld-link{font:inherit;background:none;border:0;color:#d8b25a;cursor:pointer;padding:0;margin:0 0 8px}
.sld-hud{position:fixed;left:14px;bottom:14px;display:flex;align-items:center;gap:6px;padding:6px 12px 6px 8px;background:rgba(24,24,20,.88);border:1px solid #8a7a52;border-radius:18px;color:#f2ecd9;font:inherit;cursor:pointer}
.sld-hud:hover{background:rgba(60,54,38,.95)}
.sld-hud svg{width:20px;height:20px;fill:#d8b25a}
.sld-barx{position:fixed;top:8px;left:50%;transform:translateX(-50%);display:flex;flex-wrap:wrap;align-items:center;gap:6px;max-width:90vw;padding:6px 10px;background:rgba(24,24,20,.9);border:1px solid #8a7a52;border-radius:4px}
.sld-panel{position:fixed;left:50%;top:50%;transform:translate(-50%,-50%);width:900px;max-width:96vw;height:640px;max-height:94vh;background:rgba(22,23,20,.95);border:1px solid #8a7a52;border-radius:6px;box-shadow:0 8px 40px rgba(0,0,0,.7)}
.sld-inner{display:flex;flex-direction:column;height:100%}
.sld-head{display:flex;align-items:center;gap:12px;padding:10px 14px;border-bottom:1px solid #4a4231}
.sld-title{font-size:18px;font-weight:bold;letter-spacing:2px;color:#d8b25a}
.sld-grow{flex:1 1 auto;min-width:0}
.sld-x{font:inherit;font-size:18px;width:30px;height:30px;border:1px solid #8a7a52;border-radius:3px;background:#3a332a;color:#f2ecd9;cursor:pointer}
.sld-tabs{display:flex;gap:2px;padding:6px 14px 0;border-bottom:1px solid #4a4231}
.sld-tab{font:inherit;padding:6px 16px;background:#2c2a24;color:#bdb59f;border:1px solid #4a4231;border-bottom:0;border-radius:4px 4px 0 0;cursor:pointer}
.sld-tab.sld-on{background:#4a4231;color:#fff}
.sld-body{flex:1 1 auto;overflow:auto;padding:12px 14px}
.sld-muted{color:#a9a28f}
.sld-small{font-size:12px}
.sld-note{padding:10px;border:1px solid #8a7a52;background:rgba(90,80,50,.3);border-radius:4px}
.sld-lock{color:#e8a33d;font-size:12px}
.sld-bad{color:#ff8a7a}
.sld-row{display:flex;flex-wrap:wrap;align-items:center;gap:6px;margin-bottom:8px}
.sld-mat{display:inline-flex;align-items:center;gap:4px;padding:2px 6px;background:rgba(255,255,255,.05);border-radius:3px}
.sld-ic{width:20px;height:20px;object-fit:contain;flex:none;vertical-align:middle}
.sld-lt{display:inline-flex;align-items:center;justify-content:center;background:#3d3a31;border:1px solid #6b5f43;border-radius:3px;font-size:11px;font-weight:bold}
.sld-big{width:44px;height:44px;font-size:20px}
.sld-split{display:flex;gap:14px;align-items:flex-start}
.sld-right{flex:0 0 320px;background:rgba(255,255,255,.04);border:1px solid #3d3a31;border-radius:4px;padding:10px}
.sld-yr{display:flex;gap:4px;margin-bottom:4px;align-items:center}
.sld-rn{font:inherit;width:26px;flex:none;text-align:center;background:none;border:0;color:#d8b25a;cursor:pointer;padding:0}
.sld-rn.sld-cur{color:#fff;text-decoration:underline;outline:0}
.sld-house{position:relative;height:34px;background:#5b4a36;border:1px solid #8a6e4c;border-radius:3px;color:#f2e0c0;font-size:11px;text-align:center;padding-top:2px}
.sld-wm{position:absolute;bottom:-1px;transform:translateX(-50%);padding:0 3px;font-size:10px;border-radius:2px 2px 0 0;white-space:nowrap}
.sld-door{background:#8a5a2a;border:1px solid #c08a4a}
.sld-window{background:#2f5a78;border:1px solid #6fa8d0}
.sld-road{font-size:11px;color:#a9a28f;text-align:center;border-top:2px dashed #5a5548;padding-top:3px;margin-left:30px}
.sld-sq{flex:none;display:flex;flex-wrap:wrap;align-items:center;justify-content:center;border:1px solid #3d3a31;border-radius:3px;background:rgba(255,255,255,.06)}
.sld-own{background:rgba(120,170,90,.14);border:1px dashed #6f8a55;cursor:pointer}
.sld-buy{background:repeating-linear-gradient(45deg,rgba(255,255,255,.05) 0 4px,transparent 4px 9px);cursor:pointer}
.sld-void{background:none;border-color:transparent}
.sld-cur{outline:2px solid #fff;outline-offset:1px}
.sld-dv{position:relative;display:flex;align-items:center;justify-content:center;border:2px solid;border-radius:3px;cursor:pointer;margin:1px}
.sld-dv .sld-lt{border:0;background:none;font-size:15px}
.sld-broken{border-color:#d9534f;background:rgba(217,83,79,.25)}
.sld-damaged{border-color:#e8a33d;background:rgba(232,163,61,.2)}
.sld-intact{border-color:#6fbf5a;background:rgba(111,191,90,.12)}
.sld-q{position:absolute;right:-5px;top:-5px;width:13px;height:13px;border-radius:7px;font:bold 10px/12px Arial,sans-serif;text-align:center;color:#fff}
.sld-q-repair{background:#3b7dd8}
.sld-q-remove{background:#b03a2e}
.sld-legend{display:flex;flex-wrap:wrap;gap:10px;margin:10px 0 4px;font-size:12px;color:#bdb59f;align-items:center}
.sld-legend span{display:inline-flex;align-items:center;gap:4px}
.sld-sw{display:inline-block;width:14px;height:14px;border-width:2px;border-style:solid;border-radius:2px}
.sld-lgq{position:relative;width:13px;height:13px}
.sld-lgq .sld-q{right:0;top:0}
.sld-h{font-weight:bold;color:#d8b25a;margin:10px 0 6px}
.sld-h:first-child{margin-top:0}
.sld-item{display:flex;align-items:center;gap:8px;padding:5px 6px;border-radius:3px;background:rgba(255,255,255,.03);margin-bottom:3px}
.sld-item[data-sel]{cursor:pointer}
.sld-item[data-sel]:hover{background:rgba(255,255,255,.09)}
.sld-st{font-size:11px;padding:1px 5px;border-radius:3px;border:1px solid;white-space:nowrap;background:none}
.sld-st.sld-broken{color:#ff8a7a}
.sld-st.sld-damaged{color:#f2bd6a}
.sld-st.sld-intact{color:#9fdc8a}
.sld-st.sld-queued{color:#9cc3f5;border-color:#3b7dd8}
.sld-name{font-size:15px;font-weight:bold}
.sld-dh{display:flex;gap:10px;align-items:center;margin-bottom:8px}
.sld-meter{height:6px;background:#3a372f;border-radius:3px;overflow:hidden;margin:4px 0 8px}
.sld-meter i{display:block;height:100%;border:0}
.sld-meter .sld-broken{background:#d9534f}.sld-meter .sld-damaged{background:#e8a33d}.sld-meter .sld-intact{background:#6fbf5a}
.sld-sec{border-top:1px solid #3d3a31;margin-top:10px;padding-top:8px}
.sld-body>.sld-sec:first-child{border:0;margin-top:0;padding-top:0}
.sld-dot{display:inline-block;width:9px;height:9px;border-radius:5px;background:#666;margin-right:5px}
.sld-dot.sld-lit{background:#7be06a;box-shadow:0 0 5px #7be06a}
.sld-modes{display:flex;flex-wrap:wrap;gap:4px;margin:6px 0}
.sld-type{padding:8px;border:1px solid #3d3a31;border-radius:4px;margin-bottom:8px}
.sld-field{display:flex;gap:14px;align-items:center;padding:8px 0;border-bottom:1px solid rgba(255,255,255,.05)}
.sld-ctl{flex:0 0 250px;display:flex;align-items:center;gap:8px;justify-content:flex-end}
.sld-ctl input[type=range]{flex:1 1 auto;accent-color:#d8b25a}
.sld-ctl input[type=checkbox]{width:18px;height:18px;accent-color:#d8b25a}
.sld-ctl select{font:inherit;background:#2c2a24;color:#f2ecd9;border:1px solid #8a7a52;padding:3px}
.sld-out{min-width:54px;text-align:right}
.sld-key{padding:2px 8px;border:1px solid #8a7a52;border-radius:3px;background:#2c2a24}
.sld-toast{position:fixed;left:14px;bottom:58px;max-width:420px;padding:8px 12px;background:rgba(30,34,28,.95);border:1px solid #8a7a52;border-left:4px solid #6fbf5a;border-radius:4px;box-shadow:0 4px 16px rgba(0,0,0,.5)}
.sld-toast.sld-over{position:absolute;left:50%;bottom:14px;transform:translateX(-50%);z-index:2}
.sld-toast.sld-failed{border-color:#d9534f;background:rgba(70,24,20,.95);color:#ffd6cf}`;
  (doc.head || doc.documentElement).appendChild(style);

  const root = doc.createElement("div");
  root.id = "sld-root";
  root.innerHTML =
    '<button class="sld-hud" data-send="toggle" hidden></button><div class="sld-barx" hidden></div>' +
    '<div class="sld-panel" hidden><div class="sld-inner"></div></div><div class="sld-toast" hidden></div>';
  (doc.body || doc.documentElement).appendChild(root);
  const [hud, bar, panel, toast] = root.children;
  const inner = panel.firstChild;
  const SHIELD = '<svg viewBox="0 0 24 24"><path d="M12 2 4 5v6c0 5 3.4 9.4 8 11 4.6-1.6 8-6 8-11V5l-8-3zm0 2.2 6 2.2V11c0 3.9-2.5 7.4-6 8.8V4.2z"/></svg>';

  // ---- HUD button and Layout bar -------------------------------------------------------------
  function drawChrome() {
    hud.hidden = !S.live;
    hud.title = w("tip");
    hud.innerHTML = SHIELD + "<span>" + (S.key ? t("defenseListKey", S.key) : t("defenseList")) + "</span>";
    bar.hidden = !S.bar;
    if (S.bar) bar.innerHTML = (S.bar.note ? para(S.bar.note, "sld-lock") : "") + workButtons(S.bar, true);
  }

  // Repair all and Clear all broken, as on both the Layout bar and the Yard tab.
  function workButtons(b, withList) {
    const lock = b.locked;
    return btn(w("repairAll", b.repairAll || 0), 'data-send="repairall"', lock || !b.repairAll) +
      btn(w("clearAll", b.clearAll || 0), 'data-send="clearbroken"', lock || !b.clearAll) +
      (withList ? btn(w("defenseList"), 'data-send="toggle"') : "") +
      (lock ? '<span class="sld-lock">' + esc(lock) + "</span>" : "");
  }

  // ---- the view ------------------------------------------------------------------------------
  // A bare id stands for the last whole row sent with that id; a lost one asks for the whole view.
  function take(view) {
    const list = [], kept = {};
    let lost = false;
    for (let d of view.defenses || []) {
      if (typeof d === "string") d = S.rows[d] || ((lost = true), null);
      if (!d || d.id === undefined || d.id === null || kept[d.id]) continue;
      kept[d.id] = d;
      list.push(d);
    }
    S.rows = kept;
    S.view = Object.assign({}, view, { defenses: list, materials: view.materials || [], packages: view.packages || [] });
    if (lost) send("resend");
  }

  const find = (id) => S.view.defenses.find((d) => String(d.id) === id);

  // ---- panel ---------------------------------------------------------------------------------
  // A redraw waits while a slider or list has focus, so a refresh does not pull it from the hand.
  function paint(fresh) {
    if (!S.open || !S.view) return;
    const a = doc.activeElement;
    if (!fresh && a && panel.contains(a) && a.hasAttribute("data-hold")) return void (S.pending = true);
    S.pending = false;
    const old = inner.querySelector(".sld-body"), top = old && !fresh ? old.scrollTop : 0, v = S.view;
    const body = S.tab === "power" ? powerTab(v) : S.tab === "settings" ? settingsTab(v) : yardTab(v);
    inner.innerHTML = head(v) + tabs() + '<div class="sld-body">' + body + "</div>";
    inner.lastChild.scrollTop = top;
  }

  function head(v) {
    const y = v.yard, n = v.defenses.length, key = v.settings && v.settings.key;
    const line = v.note ? "" : y ? w("placed", n, y.squares.filter((q) => q.own).length, y.squares.length) : w("placedOnly", n);
    const hint = key ? t("keyClose", key) : t("escClose");
    return '<div class="sld-head"><div class="sld-grow"><div class="sld-title">' + t("title") + "</div>" +
      '<div class="sld-sub">' + esc(line) + '</div></div><div class="sld-muted sld-small">' + hint + "</div>" +
      '<button class="sld-x" data-send="close" title="' + hint + '">\u00d7</button></div>';
  }

  function tabs() {
    return '<div class="sld-tabs">' + [["yard", "tabYard"], ["power", "tabPower"], ["settings", "tabSettings"]].map(([tab, key]) =>
      '<button class="sld-tab' + (S.tab === tab ? " sld-on" : "") + '" data-tab="' + tab + '">' + t(key) + "</button>").join("") + "</div>";
  }

  // ---- Yard tab ------------------------------------------------------------------------------
  function yardTab(v) {
    if (v.note) return para(v.note, "sld-note");
    const queued = v.defenses.filter((d) => d.queued).length;
    const top = '<div class="sld-row">' + workButtons(v, false) +
      (queued ? '<span class="sld-st sld-queued">' + t("queuedCount", queued) + "</span>" : "") + "</div>" + materials(v);
    if (!v.yard && !v.defenses.length) return top + para(w("empty"));
    return top + '<div class="sld-split"><div class="sld-grow">' + grid(v) + offGrid(v) + legend(v) + "</div>" +
      '<div class="sld-right">' + detail(v) + "</div></div>";
  }

  function materials(v) {
    const short = v.materials.filter((m) => m.need > m.free);
    if (!v.materials.length) return "";
    return '<div class="sld-row">' +
      (short.length ? '<span class="sld-bad">' + t("shortOf", short.map((m) => m.name + " " + m.free + "/" + m.need).join(", ")) + "</span>" : "") +
      v.materials.map((m) => '<span class="sld-mat' + (m.need > m.free ? " sld-bad" : "") + '" title="' + esc(m.name) + '">' +
        icon(m.icon, m.name) + esc(m.free + "/" + m.need) + "</span>").join("") + "</div>";
  }

  // Row 1 lies against the house strip at the top; the road is below the last row.
  function grid(v) {
    const y = v.yard;
    if (!y) return "";
    const cols = Math.max(1, y.cols), size = Math.max(30, Math.min(68, Math.floor(480 / cols) - 4)), width = cols * (size + 4) - 4;
    const squares = {}, spots = {};
    for (const q of y.squares) squares[q.r + ":" + q.c] = q;
    for (const d of v.defenses.filter(onGrid)) (spots[d.row + ":" + d.col] = spots[d.row + ":" + d.col] || []).push(d);
    let s = '<div class="sld-yr"><span class="sld-rn"></span><div class="sld-house" style="width:' + width + 'px">' + t("house") +
      (y.wall || []).map((f) => {
        const kind = f.kind === "door" ? "door" : "window", left = Math.max(0, Math.min(100, ((f.at - 0.5) / cols) * 100));
        return '<span class="sld-wm sld-' + kind + '" style="left:' + left.toFixed(2) + '%">' + t(kind) + "</span>";
      }).join("") + "</div></div>";
    for (let r = 1; r <= y.rows; r++) {
      s += '<div class="sld-yr"><button class="sld-rn' + (S.sel === "r:" + r ? " sld-cur" : "") + '" data-sel="r:' + r + '" title="' +
        t("row", r) + '">' + r + "</button>";
      for (let c = 1; c <= cols; c++) s += cell(squares[r + ":" + c], spots[r + ":" + c] || [], size);
      s += "</div>";
    }
    return s + '<div class="sld-road" style="width:' + width + 'px">' + t("road") + "</div>";
  }

  function cell(q, here, size) {
    const box = 'style="width:' + size + "px;height:" + size + 'px"';
    if (here.length) {
      const each = here.length > 1 ? Math.floor(size / 2) - 4 : size - 6;
      return '<div class="sld-sq" ' + box + ">" + here.map((d) => '<span class="sld-dv sld-' + state(d) +
        (S.sel === "d:" + d.id ? " sld-cur" : "") + '" data-sel="d:' + esc(d.id) + '" style="width:' + each + "px;height:" + each +
        'px" title="' + esc(d.name + " - " + w(state(d))) + '">' + icon(d.icon, d.name, "", each - 8) + mark(d) + "</span>").join("") + "</div>";
    }
    if (!q) return '<div class="sld-sq sld-void" ' + box + "></div>";
    return '<div class="sld-sq ' + (q.own ? "sld-own" : "sld-buy") + (S.sel === "s:" + q.n ? " sld-cur" : "") + '" ' + box +
      ' data-sel="s:' + esc(q.n) + '" title="' + t(q.own ? "legEmpty" : "legBuy") + '"></div>';
  }

  function mark(d) {
    if (!d.queued) return "";
    const repair = d.queued === "repair";
    return '<i class="sld-q sld-q-' + (repair ? "repair" : "remove") + '" title="' + t(repair ? "repairQueued" : "removeQueued") + '">' +
      (repair ? "+" : "\u00d7") + "</i>";
  }

  function offGrid(v) {
    const off = v.defenses.filter((d) => !onGrid(d));
    return off.length ? '<div class="sld-h">' + t("offGridLabel") + "</div>" + off.map(item).join("") : "";
  }

  function legend(v) {
    if (!v.yard) return "";
    return '<div class="sld-legend"><span><i class="sld-sw sld-own"></i>' + t("legEmpty") + "</span>" +
      '<span><i class="sld-sw sld-buy" style="border-color:#3d3a31"></i>' + t("legBuy") + "</span>" +
      '<span><i class="sld-sw sld-damaged"></i><i class="sld-sw sld-broken"></i>' + t("needsRepair") + "</span>" +
      '<span><i class="sld-lgq"><i class="sld-q sld-q-repair">+</i></i>' + t("repairQueued") + "</span>" +
      '<span><i class="sld-lgq"><i class="sld-q sld-q-remove">\u00d7</i></i>' + t("removeQueued") + "</span></div>" +
      para(w("hint"), "sld-muted sld-small");
  }

  function badge(d) {
    return '<span class="sld-st sld-' + state(d) + '">' + t(state(d)) + "</span>" +
      (d.queued ? ' <span class="sld-st sld-queued">' + t(d.queued === "repair" ? "repairQueued" : "removeQueued") + "</span>" : "");
  }

  function item(d) {
    return '<div class="sld-item" data-sel="d:' + esc(d.id) + '">' + icon(d.icon, d.name) + '<div class="sld-grow">' + esc(d.name) +
      "<small>" + esc(where(d) + " \u00b7 " + d.cur + "/" + d.max) + "</small></div>" + badge(d) + "</div>";
  }

  // The right-hand pane: what is selected, or else the list of what needs repair.
  function detail(v) {
    const kind = S.sel.slice(0, 2), arg = S.sel.slice(2), y = v.yard;
    if (kind === "d:" && find(arg)) return defense(find(arg), v);
    if (kind === "r:" && y && +arg >= 1 && +arg <= y.rows) return row(+arg, v);
    const q = kind === "s:" && y && y.squares.find((x) => x.n === arg);
    if (q) {
      const on = v.defenses.find((d) => d.row === q.r && d.col === q.c);
      return on ? defense(on, v) : square(q, v);
    }
    S.sel = "";
    if (!v.defenses.length) return para(w("empty"));
    const todo = v.defenses.filter(needs);
    return '<div class="sld-h">' + t(todo.length ? "needsRepair" : "allGood") + "</div>" +
      (todo.length ? todo.map(item).join("") : para(w("nothingNeeds")));
  }

  const back = () => '<button class="sld-link" data-sel="">' + t("back") + "</button>";

  function defense(d, v) {
    const intact = state(d) === "intact", p = d.power, pct = d.max > 0 ? Math.round((100 * d.cur) / d.max) : 0;
    let s = back() + '<div class="sld-dh">' + icon(d.icon, d.name, "sld-big") + '<div class="sld-grow"><div class="sld-name">' +
      esc(d.name) + "</div>" + para(where(d)) + "</div></div><div>" + t("condition") + " <b>" + esc(d.cur + " / " + d.max) + "</b> " +
      badge(d) + '</div><div class="sld-meter"><i class="sld-' + state(d) + '" style="width:' + Math.max(0, Math.min(100, pct)) + '%"></i></div>';
    if (d.cost && d.cost.length) {
      s += '<div class="sld-row">' + d.cost.map((c) => '<span class="sld-mat' + (c.short > 0 ? " sld-bad" : "") + '">' +
        icon(c.icon, c.name) + esc(c.count + " " + c.name + (c.short > 0 ? " (-" + c.short + ")" : "")) + "</span>").join("") + "</div>";
    }
    s += '<div class="sld-row">' + btn(w("repair"), 'data-send="repair|' + esc(d.id) + '"', intact || !d.canRepair) +
      btn(w("remove"), 'data-send="remove|' + esc(d.id) + '"', !d.canRemove, "sld-danger") + "</div>";
    if (intact) s += para(w("nothingToRepair"));
    else if (!d.canRepair && d.why) s += para(d.why, "sld-lock");
    if (!d.canRemove && d.removeWhy && d.removeWhy !== d.why) s += para(d.removeWhy, "sld-lock");
    if (!p) return s;
    const typeLabel = p.typeMode ? p.typeMode.label : v.global ? v.global.label : "";
    return s + '<div class="sld-sec"><div class="sld-h">' + t("tabPower") + '</div><div><i class="sld-dot' + (p.on ? " sld-lit" : "") + '"></i>' +
      t(p.on ? "onNow" : "offNow") + " \u00b7 " + esc(p.mode) + "</div>" + (p.managed ? "" : para(w("unmanaged"), "sld-lock")) +
      modes("power|" + d.id + "|", p.own, w("sameAsType", d.name, typeLabel)) + "</div>";
  }

  // Mode buttons: the "follow" choice first (it posts none), then the four modes; the set one is lit.
  function modes(prefix, own, follow) {
    return '<div class="sld-modes">' + btn(follow, 'data-send="' + esc(prefix) + 'none"', false, own ? "" : "sld-on") +
      Object.keys(MODES).map((m) => btn(modeWord(m), 'data-send="' + esc(prefix + m) + '"', false, own === m ? "sld-on" : "")).join("") + "</div>";
  }

  function row(n, v) {
    const sq = v.yard.squares.filter((q) => q.r === n), here = v.defenses.filter((d) => d.row === n).sort((a, b) => a.col - b.col);
    const prices = [...new Set(sq.filter((q) => !q.own).map((q) => q.price))].sort((a, b) => a - b);
    const todo = here.filter((d) => needs(d) && !d.queued).length;
    return back() + '<div class="sld-name">' + t("row", n) + "</div>" +
      para(n === 1 ? w("againstHouse") : n === 2 ? w("rowOut1") : w("rowsOut", n - 1)) +
      "<p>" + t("rowInfo", here.length, sq.filter((q) => q.own).length, sq.length) + "</p>" +
      (prices.length ? "<p>" + t("rowPrice", prices.join(" / ")) + "</p>" : "") +
      '<div class="sld-row">' + btn(w("repairRow", n, todo), 'data-send="repairrow|' + n + '"', v.locked || !todo) + "</div>" +
      (v.locked ? para(v.locked, "sld-lock") : "") + here.map(item).join("");
  }

  function square(q, v) {
    const s = back() + '<div class="sld-name">' + t(q.own ? "emptySquare" : "notYours") + "</div>" + para(w("where", q.r, q.c));
    if (!q.own) return s + "<p>" + t("unlockFor", q.price) + "</p>";
    if (!v.packages.length) return s + "<p>" + t("buildHere") + "</p>" + para(w("noPackages"));
    return s + "<p>" + t("buildHere") + '</p><div class="sld-h">' + t("installHere") + "</div>" + v.packages.map((p) =>
      '<div class="sld-item">' + icon(p.icon, p.name) + '<div class="sld-grow">' + esc(p.name) + "<small>" + t("inYard", p.yard) +
      " \u00b7 " + t("inBank", p.bank) + "</small></div>" +
      btn(w("install"), 'data-send="' + esc("install|" + q.n + "|" + p.type) + '"', !!v.locked) + "</div>").join("") +
      (v.locked ? para(v.locked, "sld-lock") : "");
  }

  // ---- Power tab -----------------------------------------------------------------------------
  function powerTab(v) {
    const powered = v.defenses.filter((d) => d.power);
    if (!powered.length) return (v.note ? para(v.note, "sld-note") : "") + para(w("noPower"));
    const global = v.global ? v.global.label : "", types = new Map();
    for (const d of powered) types.set(d.type, (types.get(d.type) || []).concat(d));
    let s = '<div class="sld-h">' + t("global", global) + "</div>";
    for (const all of types.values()) {
      const first = all[0], p = first.power, lit = all.filter((d) => d.power.on).length;
      s += '<div class="sld-type"><div class="sld-dh">' + icon(first.icon, first.name) + '<div class="sld-grow"><b>' +
        t("everyType", first.name) + '</b> <span class="sld-muted">\u00d7' + all.length + "</span><small>" +
        esc(p.typeMode ? p.typeMode.label : global) + ' \u00b7 <i class="sld-dot' + (lit ? " sld-lit" : "") + '"></i>' + lit + "/" + all.length +
        "</small></div></div>" + modes("powertype|" + first.id + "|", p.typeOwn, w("global", global)) + "</div>";
    }
    const own = powered.filter((d) => d.power.own);
    s += '<div class="sld-h">' + t("ownList") + "</div>" + (own.length ? own.map((d) =>
      '<div class="sld-item" data-sel="d:' + esc(d.id) + '">' + icon(d.icon, d.name) + '<div class="sld-grow">' + esc(d.name) + "<small>" +
      esc(where(d) + " \u00b7 " + modeWord(d.power.own)) + "</small></div>" +
      btn(w("followType"), 'data-send="power|' + esc(d.id) + '|none"') + "</div>").join("") : para(w("noneOwn")));
    return s + '<div class="sld-sec">' + para(w("powerNote"), "sld-muted sld-small") + "</div>";
  }

  // ---- Settings tab --------------------------------------------------------------------------
  function settingsTab(v) {
    const st = v.settings;
    if (!st) return para(w("noSettings"));
    const select = '<select data-set="defaultmode" data-hold="1">' + Object.keys(MODES).map((m) =>
      '<option value="' + m + '"' + (st.mode === m ? " selected" : "") + ">" + esc(modeWord(m)) + "</option>").join("") + "</select>";
    return (v.note ? para(v.note, "sld-note") : "") +
      section("setControls") +
      field("setKey", "setKeyDesc", '<span class="sld-key">' + esc(st.key || w("keyNone")) + "</span>") +
      field("setLayout", "setLayoutDesc", check("layoutcontrols", st.layout)) +
      section("tabPower") +
      field("setMode", "setModeDesc", select) +
      field("setRange", "setRangeDesc", slider("proximityrange", st.range, 1, 100, 1, "m")) +
      section("setCombat") +
      field("setCrawler", "setCrawlerDesc", slider("crawlerdodge", st.crawler, 0, 1, 0.05, "pct")) +
      field("setArmored", "setArmoredDesc", slider("armoredcrawlerdodge", st.armored, 0, 1, 0.05, "pct")) +
      field("setRate", "setRateDesc", slider("attackrate", st.rate, 0.25, 10, 0.25, "x")) +
      field("setWaves", "setWavesDesc", check("wavework", st.waves)) +
      section("setUnlocks") +
      field("setDoors", "setDoorsDesc", check("doorunlock", st.doors)) +
      field("setWindows", "setWindowsDesc", check("windowunlock", st.windows)) +
      field("setForts", "setFortsDesc", check("fortunlock", st.forts));
  }

  const section = (key) => '<div class="sld-h sld-sec">' + t(key) + "</div>";
  const check = (key, on) => '<input type="checkbox" data-set="' + key + '"' + (on ? " checked" : "") + ">";

  function field(label, desc, control) {
    return '<div class="sld-field"><div class="sld-grow"><div>' + t(label) + "</div>" + para(w(desc), "sld-muted sld-small") +
      '</div><div class="sld-ctl">' + control + "</div></div>";
  }

  function slider(key, value, min, max, step, unit) {
    return '<input type="range" data-set="' + key + '" data-unit="' + unit + '" data-hold="1" min="' + min + '" max="' + max +
      '" step="' + step + '" value="' + esc(value) + '"><output class="sld-out">' + esc(shown(unit, value)) + "</output>";
  }

  function shown(unit, value) {
    return unit === "m" ? w("meters", +value) : unit === "pct" ? Math.round(value * 100) + "%" : num(value) + "\u00d7";
  }

  // ---- events --------------------------------------------------------------------------------
  root.addEventListener("click", (e) => {
    const el = e.target.closest && e.target.closest("[data-send],[data-tab],[data-sel]");
    if (!el || !root.contains(el) || el.disabled) return;
    if (el.hasAttribute("data-send")) return send(el.getAttribute("data-send"));
    if (el.hasAttribute("data-tab")) S.tab = el.getAttribute("data-tab");
    else [S.sel, S.tab] = [el.getAttribute("data-sel"), "yard"];
    paint();
  });

  root.addEventListener("input", (e) => {
    const el = e.target, out = el.nextElementSibling;
    if (el.type === "range" && out) out.textContent = shown(el.getAttribute("data-unit"), el.value);
  });

  root.addEventListener("change", (e) => {
    const el = e.target, key = el.getAttribute && el.getAttribute("data-set");
    if (!key) return;
    send("set|" + key + "|" + (el.type === "checkbox" ? (el.checked ? "1" : "0") : el.type === "range" ? num(el.value) : el.value));
    if (el.hasAttribute("data-hold")) el.blur();
  });

  // A redraw held back while a slider or list had focus happens once it lets go.
  root.addEventListener("focusout", () => {
    if (S.pending) setTimeout(() => S.pending && paint(), 0);
  });

  // An icon that does not load becomes the letter box.
  root.addEventListener("error", (e) => {
    const img = e.target;
    if (!img || img.tagName !== "IMG" || !img.parentNode) return;
    broken.add(img.getAttribute("src"));
    const box = doc.createElement("span");
    box.className = img.className + " sld-lt";
    box.style.cssText = img.style.cssText;
    box.textContent = img.getAttribute("data-l") || "?";
    img.parentNode.replaceChild(box, img);
  }, true);

  // ---- what the mod calls --------------------------------------------------------------------
  function present(view, fresh) {
    take(view || {});
    S.open = true;
    if (fresh) S.sel = "";
    panel.hidden = false;
    drawChrome();
    paint(fresh);
  }

  window.__sldefense = {
    live(isLive, keyName) {
      [S.live, S.key] = [!!isLive, keyName || ""];
      drawChrome();
    },
    layout(b) {
      S.bar = b || null;
      drawChrome();
    },
    open: (view) => present(view, true),
    show: (view) => present(view, false),
    close() {
      S.open = S.pending = false;
      panel.hidden = true;
    },
    status(message, isOpen, kind) {
      const over = !!isOpen && S.open;
      (over ? panel : root).appendChild(toast);
      toast.className = "sld-toast" + (over ? " sld-over" : "") + (kind === "failed" ? " sld-failed" : "");
      toast.textContent = message === undefined || message === null ? "" : String(message);
      toast.hidden = false;
      clearTimeout(S.timer);
      S.timer = setTimeout(() => (toast.hidden = true), kind === "failed" ? 6000 : 4000);
    },
    dispose: () => clearTimeout(S.timer)
  };

  send("ready");
})();
