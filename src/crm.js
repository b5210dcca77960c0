// Client functions that the pages' registered scripts call.
function SignOff() { window.location = 'signin.axd?ReturnUrl=' + encodeURIComponent(window.location.href); }
function height() { if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
